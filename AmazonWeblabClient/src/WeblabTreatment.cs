namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Represents the treatment value for a weblab experiment.
    /// </summary>
    /// <remarks>
    /// Treatment semantics per weblab convention:
    /// - Control (0): The control/default treatment
    /// - T1 (1): Treatment option 1
    /// - T2 (2): Treatment option 2
    /// 
    /// Your FES/weblab configuration may use different terms (e.g., "baseline", "treatment", etc).
    /// This library only cares about 0, 1, or 2 because that's how the desired value returned by weblab is denoted on the wire.
    /// </remarks>
    public enum WeblabTreatment
    {
        /// <summary>
        /// Control treatment (0).
        /// Indicates T0, in the context of A/B testing with T0, T1, T2, etc.
        /// Indicates the default treatment in the context of a bar-raiser experiment with T1 and T2.
        /// </summary>
        Control = 0,

        /// <summary>
        /// Experimental treatment option 1 (1).
        /// </summary>
        T1 = 1,

        /// <summary>
        /// Experimental treatment option 2 (2).
        /// </summary>
        T2 = 2,
    }
}
