using System;

namespace Amazon.Weblab.Client;

/// <summary>
/// Weblab网络操作异常
/// </summary>
public sealed class WeblabNetworkException : WeblabNativeClientException
{
    /// <summary>
    /// 获取URL
    /// </summary>
    public string? Url { get; }
    
    /// <summary>
    /// 获取HTTP状态码
    /// </summary>
    public int? StatusCode { get; }

    /// <summary>
    /// 初始化Weblab网络操作异常
    /// </summary>
    /// <param name="message">错误消息</param>
    public WeblabNetworkException(string message) : base(message)
    {
    }

    /// <summary>
    /// 初始化Weblab网络操作异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="url">URL</param>
    public WeblabNetworkException(string message, string? url) : base(message)
    {
        // Only overloads taking url set Url. The message-only and inner-exception-only overloads
        // leave it null, and a null url is stored as is.
        Url = url;
    }

    /// <summary>
    /// 初始化Weblab网络操作异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="url">URL</param>
    /// <param name="statusCode">HTTP状态码</param>
    public WeblabNetworkException(string message, string? url, int statusCode) : base(message)
    {
        Url = url;
        // StatusCode stays null in overloads without statusCode. The value is stored as given with
        // no range check, so any int can appear.
        StatusCode = statusCode;
    }

    /// <summary>
    /// 初始化Weblab网络操作异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="innerException">内部异常</param>
    public WeblabNetworkException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// 初始化Weblab网络操作异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="url">URL</param>
    /// <param name="innerException">内部异常</param>
    public WeblabNetworkException(string message, string? url, Exception innerException) : base(message, innerException)
    {
        Url = url;
    }

    /// <summary>
    /// 初始化Weblab网络操作异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="url">URL</param>
    /// <param name="statusCode">HTTP状态码</param>
    /// <param name="innerException">内部异常</param>
    public WeblabNetworkException(string message, string? url, int statusCode, Exception innerException) : base(message, innerException)
    {
        Url = url;
        // No overload of this type passes an error code to the base, so ErrorCode is always null
        // for a WeblabNetworkException.
        StatusCode = statusCode;
    }
}
