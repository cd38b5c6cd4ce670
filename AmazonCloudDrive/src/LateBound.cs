/*
 * Defers producing a T until the delegate is invoked; the result may be null.
 */
using JetBrains.Annotations;

namespace Amazon.CloudDrive;

[CanBeNull]
public delegate T LateBound<out T>();
