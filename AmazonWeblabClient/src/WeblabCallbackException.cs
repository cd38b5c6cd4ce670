using System;

namespace Amazon.Weblab.Client;

/// <summary>
/// Weblab回调异常
/// </summary>
public sealed class WeblabCallbackException : WeblabNativeClientException
{
    /// <summary>
    /// 初始化Weblab回调异常
    /// </summary>
    /// <param name="message">错误消息</param>
    public WeblabCallbackException(string message) : base(message)
    {
    }

    /// <summary>
    /// 初始化Weblab回调异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="innerException">内部异常</param>
    public WeblabCallbackException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
