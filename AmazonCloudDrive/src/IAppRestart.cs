/*
 * Declares a restart contract, with or without extra arguments.
 */
namespace Amazon.CloudDrive
{
	public interface IAppRestart
	{
		void Restart();
		void Restart(params string[] additionalArgs);
	}
}
