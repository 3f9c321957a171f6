#!/usr/bin/env bash
# Builds everything, starts Xvfb, pcscd and the card stand-in, runs all tests, stops what it started.
# Ends with a plain line "N passed, N failed". Extra arguments go to `dotnet test` (e.g. --filter Name).
# ISOLATE=1 runs the whole thing in its own network and mount namespace (own pcscd, own X display),
# so that several runs on one machine do not share the virtual readers.
set -u
cd "$(dirname "$0")"
ROOT=$(pwd)
if [ "${ISOLATE:-0}" = 1 ] && [ -z "${IN_NS:-}" ]; then
  exec unshare --net --mount --propagation private env IN_NS=1 bash "$0" "$@"
fi
if [ -n "${IN_NS:-}" ]; then
  ip link set lo up
  mkdir -p /run/pcscd /tmp/.X11-unix
  mount -t tmpfs tmpfs /run/pcscd
  mount -t tmpfs tmpfs /tmp/.X11-unix
fi
CFG=${CFG:-Debug}
export CFG MONO_IOMAP=all
DISPLAY_NO=${DISPLAY_NO:-99}
RUN="$ROOT/tests/run$DISPLAY_NO"     # logs, results and the stand-in's pid file of this run
rm -rf "$RUN"; mkdir -p "$RUN"
RESULTS="$RUN/results"
if [ "${NO_BUILD:-0}" != 1 ]; then
  dotnet build Security.sln -c "$CFG" -v q -nologo || { echo "0 passed, 1 failed"; exit 1; }
fi

PIDS=()
cleanup() {
  [ -f "$VIRTUALCARD_PIDFILE" ] && kill "$(cat "$VIRTUALCARD_PIDFILE")" 2>/dev/null
  for p in "${PIDS[@]}"; do kill "$p" 2>/dev/null; done
  wait 2>/dev/null
}
trap cleanup EXIT

pgrep -f "Xvfb :$DISPLAY_NO " >/dev/null || rm -f "/tmp/.X$DISPLAY_NO-lock" "/tmp/.X11-unix/X$DISPLAY_NO"   # stale after an unclean stop
Xvfb ":$DISPLAY_NO" -screen 0 1024x768x24 -nolisten tcp >/dev/null 2>&1 & PIDS+=($!)
for i in $(seq 300); do [ -S "/tmp/.X11-unix/X$DISPLAY_NO" ] && break; sleep 0.1; done
export DISPLAY=":$DISPLAY_NO"

if [ -n "${IN_NS:-}" ] || ! pgrep -x pcscd >/dev/null; then
  [ -n "${IN_NS:-}" ] || rm -rf /run/pcscd      # a stale socket after an unclean stop
  pcscd --foreground --apdu --debug > "$RUN/pcscd.log" 2>&1 & PIDS+=($!)
fi
for i in $(seq 300); do ss -ltn | grep -q ':35963 ' && break; sleep 0.1; done

# The card stand-in; the tests restart it through this pid file when they need a fresh card.
export VIRTUALCARD_DLL="$ROOT/stubs/VirtualCard/bin/$CFG/net10.0/VirtualCard.dll"
export VIRTUALCARD_PIDFILE="$RUN/virtualcard.pid"
dotnet "$VIRTUALCARD_DLL" > "$RUN/virtualcard.log" 2>&1 & echo $! > "$VIRTUALCARD_PIDFILE"
for i in $(seq 300); do grep -q READY "$RUN/virtualcard.log" 2>/dev/null && break; sleep 0.1; done

timeout 2400 dotnet test tests/Tests.csproj -c "$CFG" --no-build --logger "trx;LogFileName=results.trx" \
  --results-directory "$RESULTS" "$@"
RC=$?
python3 - "$RESULTS" <<'PY'
import glob, re, sys
p = f = 0
for t in glob.glob(sys.argv[1] + "/*.trx"):
    s = open(t, encoding="utf-8-sig").read()
    m = re.search(r'<Counters [^>]*', s)
    if m:
        c = dict(re.findall(r'(\w+)="(\d+)"', m.group(0)))
        p += int(c.get("passed", 0)); f += int(c.get("failed", 0)) + int(c.get("error", 0)) + int(c.get("timeout", 0))
print(f"{p} passed, {f} failed")
PY
exit $RC
