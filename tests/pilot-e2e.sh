#!/usr/bin/env bash
# Pilot link end to end: the co-driver's and the pilot's app, each in a network namespace of its
# own (both bind UDP 7532), joined by a veth pair. Passes when the pilot's trip shows the km the
# co-driver set and the pilot has the co-driver's clock.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/PilotE2E >/dev/null
cleanup() {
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
app=tests/PilotE2E/bin/Debug/net10.0/PilotE2E.dll
RABBIT2_HOME="$run/codriver" ip netns exec r2a dotnet "$app" 12.345 > "$run/codriver.log" 2>&1 &
cpid=$!
for _ in $(seq 30); do grep -q '^asPilot=' "$run/codriver.log" && break; sleep 1; done
RABBIT2_HOME="$run/pilot" ip netns exec r2b dotnet "$app" > "$run/pilot.log" 2>&1 &
ppid_=$!
ok=0
for _ in $(seq 30); do
  if grep -E '^asPilot=True km=12\.345 ' "$run/pilot.log" | grep -qv 'pilotTime=00:00:00$'; then ok=1; break; fi
  sleep 1
done
echo "co-driver: $(grep '^asPilot=' "$run/codriver.log" | tail -1)"
echo "pilot:     $(grep '^asPilot=' "$run/pilot.log" | tail -1)"
if [ "$ok" = 1 ]; then echo "pilot link e2e: passed"; exit 0; fi
echo "--- co-driver log"; tail -20 "$run/codriver.log"; echo "--- pilot log"; tail -20 "$run/pilot.log"
echo "pilot link e2e: FAILED"
exit 1
