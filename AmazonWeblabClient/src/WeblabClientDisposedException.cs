using System;

namespace Amazon.Weblab.Client;
/// <summary>
/// Weblab 客户端已释放异常
/// </summary>
public sealed class WeblabClientDisposedException : WeblabNativeClientException
{
    /// <summary>
    /// 初始化Weblab客户端已释放异常
    /// </summary>
    public WeblabClientDisposedException() : base("The Weblab client has been disposed and cannot be used.")
    {
    }

    /// <summary>
    /// 初始化Weblab客户端已释放异常
    /// </summary>
    /// <param name="message">错误消息</param>
    public WeblabClientDisposedException(string message) : base(message)
    {
    }

    /// <summary>
    /// 初始化Weblab客户端已释放异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="innerException">内部异常</param>
    public WeblabClientDisposedException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
