/*
 * Decides, from the current tick and the last run time, whether to run now.
 */
using System;

namespace Amazon.CloudDrive;

public delegate bool TickWhen(DateTimeOffset tick, DateTimeOffset lastRan);
