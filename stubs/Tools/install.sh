#!/usr/bin/env bash
# Installs the stand-in of stubs/Tools under each name that the inspector service (009) starts, below ROOT
# (the service's folder, Work.cwd). Build first: dotnet build stubs/Tools/Tools.csproj
#   stubs/Tools/install.sh ROOT
set -euo pipefail
root="${1:?usage: install.sh ROOT}"
out="$(dirname "$0")/bin/Debug/net48"
[ -f "$out/Tools.exe" ] || { echo "build stubs/Tools first" >&2; exit 1; }

put() {  # put FOLDER NAME: the program and its libraries as FOLDER/NAME.exe
	mkdir -p "$root/$1"
	cp "$out"/*.dll "$out"/*.dll.config "$root/$1/"
	cp "$out/Tools.exe" "$root/$1/$2.exe"
	cp "$out/Tools.exe.config" "$root/$1/$2.exe.config"
	chmod +x "$root/$1/$2.exe"
}
put collectors/sqldc ssdc
put collectors/wmidispatcher WmiDispatcherCmdLine
put reporter ReportGenerator
put alerter AlertGenerator
put collectors/edc eddc
put collectors/smclient smclient
mkdir -p "$root/collectors/ndc"
cp "$out/Tools.exe" "$root/collectors/ndc/huntressscan.exe"
# The collectors the push dispatcher takes from collectors/ndc to the remote computers.
put collectors/ndc sddc
put collectors/ndc hipaadc
put collectors/ndc pcidc
# The network collector's blank database (an empty SQLite file), which the Reporter adds when a site has no .ndf.
[ -f "$root/collectors/ndc/blank-database.s3db" ] || : > "$root/collectors/ndc/blank-database.s3db"

# Mono finds a program started by a relative name with backslashes ("collectors\edc\eddc.exe") only under that
# literal name, and one started with a relative working folder as well relative to that folder (PushScan/WmiDispatcher).
ln -sfn "collectors/edc/eddc.exe" "$root/collectors\\edc\\eddc.exe"
ln -sfn "collectors/sqldc/ssdc.exe" "$root/collectors\\sqldc\\ssdc.exe"
ln -sfn "collectors/wmidispatcher/WmiDispatcherCmdLine.exe" "$root/collectors\\wmidispatcher\\WmiDispatcherCmdLine.exe"
mkdir -p "$root/collectors/wmidispatcher/collectors/wmidispatcher"
ln -sfn "../../WmiDispatcherCmdLine.exe" "$root/collectors/wmidispatcher/collectors/wmidispatcher/WmiDispatcherCmdLine.exe"
echo "stand-ins installed under $root"
