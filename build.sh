#!/usr/bin/env bash
# Builds Games.sln and lays out the install under out/core (see README).
#   ./build.sh          build and install
#   ./build.sh test     build, install, then run every test (under a virtual display if none is set)
set -euo pipefail
cd "$(dirname "$0")"
CORE=${CORE:-$PWD/out/core}

# LantaTec's front-end libraries (npm) into its wwwroot before the build picks them up.
003_LantaTec/src/LantaTec/wwwroot.sh
dotnet build Games.sln -c Release -nologo -v q

# Install layout: svr/ (LantaTec), app/ (BrabeMex, BBIdentify, ZalmeRex), vnc/ (BBVNCServer), local/, script/, enc/.
mkdir -p "$CORE"/{svr,app,vnc,local,script,enc}
publish() { dotnet publish "$1" -c Release -nologo -v q --no-build -o "$CORE/$2"; }
# A Mono program in app/ or vnc/ is started through a launcher of its name without extension.
launcher() {
  printf '#!/bin/sh\nexec mono "$(dirname "$0")/%s.exe" "$@"\n' "$2" > "$CORE/$1/$2"
  chmod +x "$CORE/$1/$2"
}
publish projects/BBIdentify/BBIdentify.csproj app && launcher app BBIdentify
publish projects/BBVNCServer/BBVNCServer.csproj vnc && launcher vnc BBVNCServer
# BrabeMex's launcher puts app/host (stand-ins for the Windows shutdown and procdump) first on PATH
# and keeps Mono's HKLM registry under <core>/registry.
publish projects/BrabeMex/BrabeMex.csproj app && mkdir -p "$CORE/app/host" && cp stubs/windows_host/* "$CORE/app/host/"
printf '#!/bin/sh\nd="$(cd "$(dirname "$0")" && pwd)"\nPATH="$d/host:$PATH" MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$d/../registry}" exec mono "$d/BrabeMex.exe" "$@"\n' > "$CORE/app/BrabeMex"
chmod +x "$CORE/app/BrabeMex"
# Stand-in for the user32 display-settings calls (BrabeMex.exe.config maps them to it), from the X display.
cc -shared -fPIC -O2 -o "$CORE/app/libuser32_display.so" stubs/user32_display/user32_display.c -lXrandr -lX11
# Stand-in for the native decoder API (mmAPI) that the display layer loads from app/: its own version, no in-process interface.
cc -shared -fPIC -O2 -o "$CORE/app/libmmAPI.so" stubs/mmAPI/mmAPI.c
# Stand-in for the VNC viewer that a region's VNC item runs.
cp stubs/BBVNCClient/BBVNCClient.exe "$CORE/vnc/"
# Stand-in for the native decoder, started by the display layer from the MultiMedia path (app/).
publish stubs/app_decode_client/app_decode_client.csproj app && launcher app app_decode_client
publish projects/ZalmeRex/ZalmeRex.csproj app && launcher app ZalmeRex
# LantaTec (with wwwroot) into svr/; its database template bb_org.db from the schema, bb.db where missing.
LT=003_LantaTec/src/LantaTec
publish $LT/LantaTec.csproj svr && cp $LT/LantaTec "$CORE/svr/" && cp -r $LT/docs "$CORE/"
# LantaTec's launcher puts svr/host (stand-ins for date -s and timedatectl) first on PATH.
mkdir -p "$CORE/svr/host" && cp stubs/clock_host/* "$CORE/svr/host/"
rm -f "$CORE/svr/bb_org.db" && sqlite3 "$CORE/svr/bb_org.db" < $LT/bb_org.sql
[ -f "$CORE/svr/bb.db" ] || cp "$CORE/svr/bb_org.db" "$CORE/svr/bb.db"
# NorroVo, the BrabeMex test client, started by hand.
publish projects/NorroVo/NorroVo.csproj app && launcher app NorroVo

if [ "${1:-}" = test ]; then
  if [ -z "${DISPLAY:-}" ]; then run=(xvfb-run -a -s "-screen 0 1920x1080x24"); else run=(); fi
  # One test project at a time, each on its own virtual display (windows of one don't meet another's);
  # a test that stops moving for 5 minutes fails under its name.
  rc=0
  for t in tests/*/*.Tests.csproj; do
    "${run[@]}" dotnet test "$t" -c Release --no-build -nologo --blame-hang-timeout 5m --blame-hang-dump-type none || rc=1
  done
  exit $rc
fi
