@rem Stand-in for the toolset's intconsole.bat, which can't be had here: it hands the class run
@rem (<unique id> "<ini>" <0|1>) on to the ct.exe stand-in two folders up and ends with its exit code.
@"%~dp0..\..\ct.exe" -p %1 intconsole %2 %3
@exit %ERRORLEVEL%
