#!/usr/bin/env bash
# Builds Interrogator with every stand-in into out/ (Interrogator.exe with ConnectAL.dll, ConnectGW.dll
# and the other stand-in libraries beside it, the stand-in toolset in out/toolset and platforms in
# out/platforms) and the help file into documentation/, then runs the tests. Needs the .NET SDK,
# i686-w64-mingw32-gcc and chmcmd.
set -euo pipefail
cd "$(dirname "$0")"
rm -rf out
dotnet build src/Interrogator.csproj -c Release -o out
dotnet build stubs/ct/ct.csproj -c Release -o out/toolset/bin
dotnet build stubs/TargetManager/TargetManager.csproj -c Release -o out/toolset/bin
cp -r stubs/toolset stubs/platforms out/
i686-w64-mingw32-gcc -O2 -Wall -shared -static-libgcc -o out/ConnectGW.dll stubs/ConnectGW/ConnectGW.c
# Help looks for documentation/InterrogatorHelp.chm one level above out/Interrogator.exe.
(cd documentation && chmcmd InterrogatorHelp.hhp)
dotnet test tests/Interrogator.Tests/Interrogator.Tests.csproj --logger "console;verbosity=normal"
