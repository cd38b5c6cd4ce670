/*
 * Base for onboarding pages: OnSelected is called when a page is shown, and OnNext returns whether
 * navigation may complete.
 */
using System;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.UI.OnboardingWindow;

public abstract class OnboardingPageViewModel : ReactiveLiteObject, IDisposable
{
    public abstract Task<bool> OnSelected();
    public abstract Task<bool> OnNext();
}
