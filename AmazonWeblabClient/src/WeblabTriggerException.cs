using System;

namespace Amazon.Weblab.Client;

/// <summary>
/// Weblab触发异常
/// </summary>
public sealed class WeblabTriggerException : WeblabNativeClientException
{
    /// <summary>
    /// 获取治疗值
    /// </summary>
    public int? Treatment { get; }

    /// <summary>
    /// 初始化Weblab触发异常
    /// </summary>
    /// <param name="message">错误消息</param>
    public WeblabTriggerException(string message) : base(message)
    {
    }

    /// <summary>
    /// 初始化Weblab触发异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="treatment">治疗值</param>
    public WeblabTriggerException(string message, int treatment) : base(message)
    {
        // Unlike the other subclasses, the (message, int) overload sets Treatment, not ErrorCode,
        // and ErrorCode stays null. Setting an error code also requires passing a treatment.
        Treatment = treatment;
    }

    /// <summary>
    /// 初始化Weblab触发异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="treatment">治疗值</param>
    /// <param name="errorCode">错误代码</param>
    public WeblabTriggerException(string message, int treatment, int errorCode) : base(message, errorCode)
    {
        // The argument order is treatment, then errorCode. Swapping the two ints still compiles
        // and stores each value in the other's property.
        Treatment = treatment;
    }

    /// <summary>
    /// 初始化Weblab触发异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="innerException">内部异常</param>
    public WeblabTriggerException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// 初始化Weblab触发异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="treatment">治疗值</param>
    /// <param name="innerException">内部异常</param>
    public WeblabTriggerException(string message, int treatment, Exception innerException) : base(message, innerException)
    {
        Treatment = treatment;
    }

    /// <summary>
    /// 初始化Weblab触发异常
    /// </summary>
    /// <param name="message">错误消息</param>
    /// <param name="treatment">治疗值</param>
    /// <param name="errorCode">错误代码</param>
    /// <param name="innerException">内部异常</param>
    public WeblabTriggerException(string message, int treatment, int errorCode, Exception innerException) : base(message, errorCode, innerException)
    {
        // This is the only overload that records treatment, error code and inner exception
        // together.
        Treatment = treatment;
    }
}
