-- Opens the app again (launchd job restart_app.plist) unless it is already running: argv 1 is the bundle path, argv 2 its id.
on run argv
	set appPath to item 1 of argv
	set appId to item 2 of argv
	tell application "System Events" to set isRunning to exists (processes where bundle identifier is appId)
	if not isRunning then do shell script "/usr/bin/open " & quoted form of appPath & " --args --source-restart"
end run
