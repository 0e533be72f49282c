#!/usr/bin/env bash
# Stops what ./start.sh started.
cd "$(dirname "$0")"
pids=""
for name in nginx fastcgi standin smtp mariadb; do
  if [ -f ".run/$name.pid" ]; then
    pid=$(cat ".run/$name.pid")
    kill "$pid" 2>/dev/null && pids="$pids $pid"
    rm -f ".run/$name.pid"
  fi
done
for _ in $(seq 1 50); do
  alive=""
  for pid in $pids; do kill -0 "$pid" 2>/dev/null && alive=1; done
  [ -z "$alive" ] && break
  sleep 0.2
done
