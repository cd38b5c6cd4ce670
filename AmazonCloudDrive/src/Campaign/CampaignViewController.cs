/*
 * Registers an empty CampaignViewController class with the Objective-C runtime by that name.
 */
using AppKit;
using Foundation;

namespace Amazon.CloudDrive.Campaign
{
	[Register ("CampaignViewController")]
	public class CampaignViewController
	{
	}
}
