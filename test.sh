#!/usr/bin/env bash
# Builds and starts the portal (./start.sh), runs the HTTP tests in tests/ against it, then stops it.
cd "$(dirname "$0")"
./start.sh || exit 1
dotnet test tests/ParkingSystem.Tests --logger "console;verbosity=normal" 2>&1 | tee .run/test.log
rc=${PIPESTATUS[0]}
./stop.sh
passed=$(grep -E '^ +Passed: +[0-9]+$' .run/test.log | tail -1 | grep -oE '[0-9]+')
failed=$(grep -E '^ +Failed: +[0-9]+$' .run/test.log | tail -1 | grep -oE '[0-9]+')
echo "${passed:-0} passed, ${failed:-0} failed"
exit $rc
