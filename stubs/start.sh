#!/usr/bin/env bash
# Starts the launcher here with its stand-ins: the stand-in ixbeno.example server (stubs/ixbeno_server.py)
# serving a client folder that holds the stand-in samp.dll (stubs/samp), a folder holding a file named
# gta_sa.exe as the game (named in the saved settings), and the window under Xvfb. Needs root.
set -e
cd "$(dirname "$0")/.."
dotnet build stubs/samp -c Release -v q
dotnet build src -c Release -v q
work=${IXBENO_WORK:-/tmp/ixbeno-try}
mkdir -p "$work/client" "$work/game" "$HOME/.config/Ixbeno"
cp stubs/samp/bin/Release/net48/samp.dll "$work/client/"
touch "$work/game/gta_sa.exe"
[ -f "$HOME/.config/Ixbeno/settings.json" ] || echo "{\"nick\":\"\",\"gta\":\"$work/game\"}" > "$HOME/.config/Ixbeno/settings.json"
python3 stubs/ixbeno_server.py --client "$work/client" --version 1.0 --server 127.0.0.1:7777 --password tajne &
server=$!
trap 'kill $server' EXIT
sleep 4
xvfb-run -a -s "-screen 0 1280x800x24" mono src/bin/Release/net48/Vibe90Launcher.exe "$@"
