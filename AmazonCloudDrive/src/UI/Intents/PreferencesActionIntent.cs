using Amazon.CloudDrive.UI.PreferencesWindow;
using ReactiveUI;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Event raised by the preferences window to indicates the
/// window closed and to indicate the user action.
/// </summary>
public class PreferencesActionIntent : UserIntentEvent
{
    /// <summary>
    /// Leaves both properties at their defaults, so the view model is null.
    /// </summary>
    public PreferencesActionIntent() { }

    /// <summary>
    /// The view model must not be null. The action is an enum and is taken as given.
    /// </summary>
    public PreferencesActionIntent(CloseAction action, PreferencesViewModel viewModel)
    {
        if (viewModel is null)
        {
            throw new ArgumentNullException(nameof(viewModel));
        }

        this.CloseAction = action;
        PreferencesViewModel = viewModel;
    }

    public CloseAction CloseAction { get; set; }

    public PreferencesViewModel PreferencesViewModel { get; set; }
}
