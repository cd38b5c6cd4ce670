/*
 * Abstract base for the client's exceptions, adding an optional numeric error code to the message
 * and inner exception.
 */
using System;

namespace Amazon.Weblab.Client;

public abstract class WeblabNativeClientException : Exception
{
    /// <summary>
    /// 获取错误代码
    /// </summary>
    public int? ErrorCode { get; }

    protected WeblabNativeClientException(string message) : base(message)
    {
    }

    protected WeblabNativeClientException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// Only this constructor and the next set ErrorCode; the others leave it null, so "no code"
    /// stays distinct from code 0.
    /// </summary>
    protected WeblabNativeClientException(string message, int errorCode) : base(message)
    {
        ErrorCode = errorCode;
    }

    protected WeblabNativeClientException(string message, int errorCode, Exception innerException) : base(message, innerException)
    {
        ErrorCode = errorCode;
    }
}
