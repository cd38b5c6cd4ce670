/*
 * Registers an empty CampaignView class with the Objective-C runtime under that name.
 */
using AppKit;
using Foundation;
using ObjCRuntime;

namespace Amazon.CloudDrive.Campaign
{
	[Register ("CampaignView")]
	public class CampaignView
	{
	}
}
