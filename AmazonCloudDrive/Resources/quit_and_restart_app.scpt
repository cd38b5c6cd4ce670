-- AppRestart: quits the app (argv 2 is its bundle id), waits until it is gone, then opens argv 1 with the arguments in argv 3.
on run argv
	set appPath to item 1 of argv
	set appId to item 2 of argv
	set appArgs to item 3 of argv
	tell application id appId to quit
	repeat while application id appId is running
		delay 0.5
	end repeat
	do shell script "/usr/bin/open " & quoted form of appPath & " --args " & appArgs
end run
