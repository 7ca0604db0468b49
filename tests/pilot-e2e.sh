#!/usr/bin/env bash
# Pilot link end to end: the app in the host stand-in twice, the co-driver's and the pilot's, each
# in a network namespace of its own (both bind UDP 7532), joined by a veth pair. The co-driver
# drives a GPS track; the pilot's preferences select the RabbitPilot odometer at the co-driver's
# address. Passes when a pilot's screen line, in pilot mode (its chronometer without tenths),
# shows the co-driver's speed and one of the trip km the co-driver's screen showed.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build stubs/Rabbit2.Host >/dev/null
host=stubs/Rabbit2.Host/bin/Debug/net10.0/Rabbit2.Host.dll
cleanup() {
  exec 7>&- 2>/dev/null || true
  for p in ${cpid:-} ${ppid_:-}; do kill "$p" 2>/dev/null || true; wait "$p" 2>/dev/null || true; done
  for n in r2a r2b; do ip netns del $n 2>/dev/null || true; done
  ip link del r2va 2>/dev/null || true
  rm -rf "${run:-}"
}
cleanup
run=$(mktemp -d)
trap cleanup EXIT
ip netns add r2a
ip netns add r2b
ip link add r2va type veth peer name r2vb
ip link set r2va netns r2a
ip link set r2vb netns r2b
ip -n r2a addr add 10.77.0.1/24 dev r2va
ip -n r2b addr add 10.77.0.2/24 dev r2vb
for n in a b; do ip -n r2$n link set r2v$n up; ip -n r2$n link set lo up; done

mkdir -p "$run/codriver" "$run/pilot"
echo '{"SelectedOdometerId": "RabbitPilot", "RabbitPilotServer": "IP: 10.77.0.1"}' > "$run/pilot/preferences.json"
printf '40.%06d,-3.700000,90,0\n' $(seq 0 250 30000) > "$run/track.csv"
# Both read standard input from this fifo; closing fd 7 ends them.
mkfifo "$run/in"
RABBIT2_HOME="$run/codriver" RABBIT2_GPS_TRACK="$run/track.csv" ip netns exec r2a dotnet "$host" < "$run/in" > "$run/codriver.log" 2>&1 &
cpid=$!
exec 7> "$run/in"
for _ in $(seq 30); do grep -q '| Odometer' "$run/codriver.log" && break; sleep 1; done
RABBIT2_HOME="$run/pilot" ip netns exec r2b dotnet "$host" < "$run/in" > "$run/pilot.log" 2>&1 &
ppid_=$!
ok=0
for _ in $(seq 30); do
  sleep 1
  for km in $(grep -E '\| [0-9:]{8} \| [0-9:]{8} \| 90\.0 \| Speed' "$run/pilot.log" | grep -oE '[0-9.]+ \| Odometer' | cut -d' ' -f1); do
    [ "$km" != 0.000 ] && grep -qF "| $km | Odometer" "$run/codriver.log" && ok=1
  done
  [ "$ok" = 1 ] && break
done
echo "co-driver: $(grep '| Odometer' "$run/codriver.log" | tail -1)"
echo "pilot:     $(grep '| Odometer' "$run/pilot.log" | tail -1)"
if [ "$ok" = 1 ]; then echo "pilot link e2e: passed"; exit 0; fi
echo "--- co-driver log"; tail -20 "$run/codriver.log"; echo "--- pilot log"; tail -20 "$run/pilot.log"
echo "pilot link e2e: FAILED"
exit 1
