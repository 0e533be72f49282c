#!/usr/bin/env bash
# Stops what ./start.sh started.
cd "$(dirname "$0")"
for name in nginx fastcgi standin smtp mariadb; do
  if [ -f ".run/$name.pid" ]; then
    kill "$(cat ".run/$name.pid")" 2>/dev/null || true
    rm -f ".run/$name.pid"
  fi
done
sleep 1
