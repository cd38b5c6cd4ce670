/*
 * Drop option that also exposes icon name, description and help text.
 */
namespace Amazon.CloudDrive.Services.DragDrop
{
    public interface IDynamicDragDropOption : IDragDropOption
    {
        string IconName { get;  }
        string Description { get;  }
        string HelpText { get; }
    }
}
