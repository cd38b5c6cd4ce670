/*
 * Names how a session began: app opened, new install, upgrade restart, startup, resume from sleep,
 * or opening from a particular entry point.
 */
namespace Amazon.CloudDrive;

public enum SessionStartSource
{
    AppOpened,
    NewInstall,
    UpgradeRestart,
    Startup,
    ResumeFromSleep,
    AppOpenedFromStartMenu,
    AppOpenedFromDesktop,
    AppOpenedFromAutoplay
}
