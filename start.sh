#!/bin/sh
# Starts ralteVan with its stand-ins: the back office (stubs/BackOffice) on 127.0.0.1:18080, and on socat pty pairs
# under $RUN (default /tmp/ralteVan) a store DEX receiver and a vending machine (stubs/Devices) and a printer
# (stubs/Devices, also on loopback port 9100 for the Bluetooth stand-in). The program's own ends of the lines are
# $RUN/dex, $RUN/vend and $RUN/print; the stand-ins' logs and the printer's record go to $RUN. The stand-ins stop
# when the program ends.
set -e
cd "$(dirname "$0")"
RUN=${RUN:-/tmp/ralteVan}
dotnet build ralteVan.sln -v q -nologo >/dev/null
gcc -shared -fPIC -O2 -o stubs/ptyshim/libptyshim.so stubs/ptyshim/ptyshim.c -ldl
mkdir -p "$RUN/backoffice"
cp -n stubs/BackOffice/data/* "$RUN/backoffice/"
export LD_PRELOAD="$PWD/stubs/ptyshim/libptyshim.so" MONO_IOMAP=all
pids=""
trap 'kill $pids 2>/dev/null' EXIT INT TERM
mono stubs/BackOffice/bin/Debug/net48/BackOffice.exe 18080 "$RUN/backoffice" >"$RUN/backoffice.log" & pids="$pids $!"
for pair in "dex store" "vend machine" "print printer"; do
    set -- $pair
    rm -f "$RUN/$1" "$RUN/$2"
    socat pty,link="$RUN/$1",raw,echo=0 pty,link="$RUN/$2",raw,echo=0 & pids="$pids $!"
done
while [ ! -e "$RUN/store" ] || [ ! -e "$RUN/machine" ] || [ ! -e "$RUN/printer" ]; do sleep 0.1; done
devices=stubs/Devices/bin/Debug/net48/Devices.exe
mono $devices dexstore "$RUN/store" >"$RUN/store.log" & pids="$pids $!"
mono $devices vending "$RUN/machine" >"$RUN/machine.log" & pids="$pids $!"
mono $devices printer "$RUN/printer" --record "$RUN/printer.bin" --tcp 9100 >"$RUN/printer.log" & pids="$pids $!"
mono ralteVan/bin/Debug/net48/ralteVan.exe
