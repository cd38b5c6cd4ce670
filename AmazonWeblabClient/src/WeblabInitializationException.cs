using System;

namespace Amazon.Weblab.Client;
/// <summary>
/// Weblab客户端初始化异常
/// </summary>
public sealed class WeblabInitializationException : WeblabNativeClientException
{
    /// <summary>
    /// 初始化Weblab客户端初始化异常
    /// </summary>
    /// <param name="message">错误消息</param>
    public WeblabInitializationException(string message) : base(message)
    {
    }

    /// <summary>
    /// 初始化Weblab客户端初始化异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="errorCode">错误代码</param>
    public WeblabInitializationException(string message, int errorCode) : base(message, errorCode)
    {
    }

    /// <summary>
    /// 初始化Weblab客户端初始化异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="innerException">内部异常</param>
    public WeblabInitializationException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
