#!/usr/bin/env bash
# Starts the launcher against the stand-ins. Builds the launcher and the game-client stand-in,
# copies the sample site to run/site with Main.exe and the launcher's exe among its files, lays out
# the game folder run/game with the launcher and a config pointing at the stand-in update server,
# starts the update-server and game-server stand-ins, then runs the launcher there (under xvfb-run
# when there is no display). run/ is ignored by git and kept between starts.
set -e
cd "$(dirname "$0")/.."
UPDATE_PORT=${UPDATE_PORT:-8780}
GAME_PORT=55901 # the Port in stubs/site/site.json

dotnet build src -c Release -o run/build/launcher -nologo -v q
dotnet build stubs/GameClient -c Release -o run/build/client -nologo -v q
rm -rf run/site
cp -r stubs/site run/site
cp run/build/client/Main.exe run/build/launcher/MuLauncher.exe run/site/files/
mkdir -p run/game
cp run/build/launcher/MuLauncher.exe run/game/
sed "s#https://update.server.example/manifest.json#http://127.0.0.1:$UPDATE_PORT/manifest.json#" \
    run/build/launcher/MuLauncher.exe.config > run/game/MuLauncher.exe.config

python3 stubs/update_server.py run/site "$UPDATE_PORT" &
python3 stubs/game_server.py "$GAME_PORT" &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
sleep 1

cd run/game
if [ -n "$DISPLAY" ]; then
    mono MuLauncher.exe
else
    xvfb-run -a -s "-screen 0 1366x768x24" mono MuLauncher.exe
fi
