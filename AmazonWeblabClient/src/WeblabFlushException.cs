using System;

namespace Amazon.Weblab.Client;

/// <summary>
/// Weblab刷新异常
/// </summary>
public sealed class WeblabFlushException : WeblabNativeClientException
{
    /// <summary>
    /// 初始化Weblab刷新异常
    /// </summary>
    /// <param name="message">错误消息</param>
    public WeblabFlushException(string message) : base(message)
    {
    }

    /// <summary>
    /// 初始化Weblab刷新异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="errorCode">错误代码</param>
    public WeblabFlushException(string message, int errorCode) : base(message, errorCode)
    {
    }

    /// <summary>
    /// 初始化Weblab刷新异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="innerException">内部异常</param>
    public WeblabFlushException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
