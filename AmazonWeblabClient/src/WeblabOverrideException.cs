using System;

namespace Amazon.Weblab.Client;

/// <summary>
/// Weblab覆盖异常
/// </summary>
public sealed class WeblabOverrideException : WeblabNativeClientException
{
    /// <summary>
    /// 获取实验ID
    /// </summary>
    public string? ExperimentId { get; }

    /// <summary>
    /// 初始化Weblab覆盖异常
    /// </summary>
    /// <param name="message">错误消息</param>
    public WeblabOverrideException(string message) : base(message)
    {
    }

    /// <summary>
    /// 初始化Weblab覆盖异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="experimentId">实验ID</param>
    public WeblabOverrideException(string message, string? experimentId) : base(message)
    {
        // Only overloads taking experimentId set ExperimentId, and the others leave it null. A
        // null argument is stored as given.
        ExperimentId = experimentId;
    }

    /// <summary>
    /// 初始化Weblab覆盖异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="errorCode">错误代码</param>
    public WeblabOverrideException(string message, int errorCode) : base(message, errorCode)
    {
    }

    /// <summary>
    /// 初始化Weblab覆盖异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="experimentId">实验ID</param>
    /// <param name="errorCode">错误代码</param>
    public WeblabOverrideException(string message, string? experimentId, int errorCode) : base(message, errorCode)
    {
        // The (message, errorCode) overload leaves ExperimentId null, so callers wanting both
        // values must use this one.
        ExperimentId = experimentId;
    }

    /// <summary>
    /// 初始化Weblab覆盖异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="innerException">内部异常</param>
    public WeblabOverrideException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// 初始化Weblab覆盖异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="experimentId">实验ID</param>
    /// <param name="innerException">内部异常</param>
    public WeblabOverrideException(string message, string? experimentId, Exception innerException) : base(message, innerException)
    {
        ExperimentId = experimentId;
    }

    /// <summary>
    /// 初始化Weblab覆盖异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="experimentId">实验ID</param>
    /// <param name="errorCode">错误代码</param>
    /// <param name="innerException">内部异常</param>
    public WeblabOverrideException(string message, string? experimentId, int errorCode, Exception innerException) : base(message, errorCode, innerException)
    {
        // This is the only overload that keeps the experiment id, error code and inner exception
        // at once. The three-argument overloads each drop one of them.
        ExperimentId = experimentId;
    }
}
