#!/usr/bin/env bash
# Starts the program: the service replacement on a local port, then the host runner with the app's launcher
# activity, pointed at it (PIVOTAL_SERVICE_URL). Commands come from the terminal, from standard input, or from
# a file given as the first argument (./start.sh commands.txt); other arguments name the activity to start,
# with key=value extras (./start.sh ResetPasswordActivity key=value). The app's data stays in .run/home
# (HOME; the app's data folder is HOME/Documents), the service's log (password-reset mails) in .run/service.log,
# the app's log (its console output, crashes) in .run/app.log.
# PORT=5000 ./start.sh uses a fixed port; by default a free one is taken.
set -e
commands=/dev/stdin
if [ $# -gt 0 ] && [ -f "$1" ]; then
	commands=$(cd "$(dirname "$1")" && pwd)/$(basename "$1")
	shift
fi
cd "$(dirname "$0")"
root=$PWD
runner=stubs/Android/Host/bin/Debug/net10.0/HostRunner.dll
service=stubs/PivotalService/bin/Debug/net10.0/PivotalService.dll
mkdir -p .run/home/Documents

# Build first when a source is newer than the build.
if [ ! -f "$runner" ] || [ ! -f "$service" ] || [ -n "$(find PivotalCoreDroid Com.Obbetec.Android.Ble GalriVel PivotalCore DalveTia stubs Directory.Build.props -newer "$runner" -type f \
		\( -name '*.cs' -o -name '*.csproj' -o -name '*.axml' -o -name '*.xml' -o -name '*.targets' -o -name '*.props' \) \
		-not -path '*/obj/*' -not -path '*/bin/*' -print -quit)" ]; then
	echo "building..." >&2
	for project in stubs/PivotalService/PivotalService.csproj stubs/Android/Host/HostRunner.csproj; do
		dotnet build "$project" -nologo -v q > .run/build.log 2>&1 || { cat .run/build.log >&2; exit 1; }
	done
	touch "$runner"
fi

port=${PORT:-$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])' 2>/dev/null || echo 5000)}
dotnet "$service" --port "$port" > .run/service.log 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; wait $server 2>/dev/null' EXIT
trap 'exit 130' INT TERM
for i in $(seq 1 100); do
	(exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
	kill -0 $server 2>/dev/null || { cat .run/service.log >&2; exit 1; }
	sleep 0.1
done

export HOME=$root/.run/home
export PIVOTAL_SERVICE_URL=http://127.0.0.1:$port/PivotalService/PivotalService.svc/secure/
export PROFILE_PICTURE_URL=http://127.0.0.1:$port/PivotalService/pictures/
dotnet "$runner" "$@" < "$commands" 2> .run/app.log
