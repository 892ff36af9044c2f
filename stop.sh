#!/usr/bin/env bash
# Ends the processes that start.sh started, by their ids.
cd "$(dirname "$0")"
RUN_DIR=${RUN_DIR:-$(pwd)/.run}
for pidfile in "$RUN_DIR"/*.pid; do
    [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null
    rm -f "$pidfile"
done
true
