#!/bin/sh
# Plays the game on this machine: starts the game server stand-in in the background (its log in $TMPDIR/gameserver.log),
# then the player, pointed at it, which reads its commands from stdin (show, tap, type, wait, quit).
cd "$(dirname "$0")/.." || exit 1
dotnet build stubs/GameServer -v q --nologo -clp:ErrorsOnly && dotnet build examples/Player -v q --nologo -clp:ErrorsOnly || exit 1
dotnet run --no-build --project stubs/GameServer </dev/null >"${TMPDIR:-/tmp}/gameserver.log" 2>&1 &
SERVER=$!
GAME_SERVER_HOST=127.0.0.1 dotnet run --no-build --project examples/Player
kill $SERVER
