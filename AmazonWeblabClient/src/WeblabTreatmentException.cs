using System;

namespace Amazon.Weblab.Client;

/// <summary>
/// Weblab治疗异常
/// </summary>
public sealed class WeblabTreatmentException : WeblabNativeClientException
{
    /// <summary>
    /// 获取实验ID
    /// </summary>
    public string? ExperimentId { get; }

    /// <summary>
    /// 初始化Weblab治疗异常
    /// </summary>
    /// <param name="message">错误消息</param>
    public WeblabTreatmentException(string message) : base(message)
    {
    }

    /// <summary>
    /// 初始化Weblab治疗异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="experimentId">实验ID</param>
    public WeblabTreatmentException(string message, string? experimentId) : base(message)
    {
        // Only overloads taking experimentId set ExperimentId. The (message, errorCode) and
        // (message, innerException) overloads leave it null.
        ExperimentId = experimentId;
    }

    /// <summary>
    /// 初始化Weblab治疗异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="errorCode">错误代码</param>
    public WeblabTreatmentException(string message, int errorCode) : base(message, errorCode)
    {
    }

    /// <summary>
    /// 初始化Weblab治疗异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="experimentId">实验ID</param>
    /// <param name="errorCode">错误代码</param>
    public WeblabTreatmentException(string message, string? experimentId, int errorCode) : base(message, errorCode)
    {
        // experimentId may be null, so ExperimentId can be null even when ErrorCode is set. Check
        // each property on its own.
        ExperimentId = experimentId;
    }

    /// <summary>
    /// 初始化Weblab治疗异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="innerException">内部异常</param>
    public WeblabTreatmentException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// 初始化Weblab治疗异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="experimentId">实验ID</param>
    /// <param name="innerException">内部异常</param>
    public WeblabTreatmentException(string message, string? experimentId, Exception innerException) : base(message, innerException)
    {
        ExperimentId = experimentId;
    }

    /// <summary>
    /// 初始化Weblab治疗异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="experimentId">实验ID</param>
    /// <param name="errorCode">错误代码</param>
    /// <param name="innerException">内部异常</param>
    public WeblabTreatmentException(string message, string? experimentId, int errorCode, Exception innerException) : base(message, errorCode, innerException)
    {
        // This is the only overload that keeps the experiment id, error code and inner exception
        // together. Each three-argument overload drops one of them.
        ExperimentId = experimentId;
    }
}
