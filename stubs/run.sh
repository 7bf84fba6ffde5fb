#!/usr/bin/env bash
# Starts Hotel-Spider - Interface here as the hotel would, with the stand-ins from stubs/: builds it,
# lays out run/ (the program beside the PMS stand-in's CONFIG.FPW and DATEN), starts the Hotel-Spider
# stand-in with the samples on 127.0.0.1 and points the program's settings at it.
# The PMS stand-in names another hotel than the licensed one, so the start ends at the licence refusal.
set -euo pipefail
cd "$(dirname "$0")/.."
port=${PORT:-8765}
dotnet build -c Release -v q src/IfcWin.csproj
dotnet build -c Release -v q stubs/HotelSpider/HotelSpider.csproj
rm -rf run && mkdir run
cp src/bin/Release/net48/* run/
cp -r stubs/pms/CONFIG.FPW stubs/pms/DATEN run/
sed -i -e "s|^url = .*|url = http://127.0.0.1:$port/|" -e "s|^hotelCode =.*|hotelCode = 4711|" \
  -e "s|^user =.*|user = pension|" -e "s|^password =.*|password = geheim|" run/IfcWin.ini
mono stubs/HotelSpider/bin/Release/net48/HotelSpider.exe "$port" stubs/HotelSpider/samples 4711 pension geheim &
trap "kill $!" EXIT
cd run
if [ -n "${DISPLAY:-}" ]; then mono IfcWin.exe; else xvfb-run -a mono IfcWin.exe; fi
