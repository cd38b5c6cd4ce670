using JetBrains.Annotations;

namespace Amazon.CloudDrive;

// Lets the caller of a method write their function the same as a field
[CanBeNull]
public delegate T Mutable<out T>();
