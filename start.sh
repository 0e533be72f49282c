#!/usr/bin/env bash
# Installs what is missing, builds, and starts the portal on http://127.0.0.1:8080/ :
# MariaDB (port 3307, data in .run/mariadb), the SQL Server stand-in (stubs/SqlServerStandIn, port 1433),
# an SMTP server for the mail (port 2525, log .run/smtp.log), fastcgi-mono-server4 (port 9000) and nginx.
# ./stop.sh stops them.
set -euo pipefail
cd "$(dirname "$0")"
top=$PWD
run=$top/.run
./stop.sh >/dev/null 2>&1 || true
mkdir -p "$run/tmp"

missing=""
for p in mono-complete mono-fastcgi-server4 nginx mariadb-server; do
  dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends $missing >"$run/apt.log"
fi

dotnet build src/ParkingSystem.csproj -v q -nologo >"$run/build.log" || { cat "$run/build.log"; exit 1; }
dotnet build stubs/SqlServerStandIn -c Release -v q -nologo >>"$run/build.log" || { cat "$run/build.log"; exit 1; }

wait_port() { for _ in $(seq 1 100); do (echo >"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 0.2; done; echo "port $1 did not open" >&2; return 1; }
start() { local name=$1; shift; nohup "$@" >"$run/$name.log" 2>&1 & echo $! >"$run/$name.pid"; }

# MariaDB with a data folder of the project's own, then the schema and procedures.
if [ ! -d "$run/mariadb/mysql" ]; then
  mariadb-install-db --user=root --datadir="$run/mariadb" --auth-root-authentication-method=socket >"$run/mariadb-install.log"
fi
start mariadb mariadbd --no-defaults --user=root --datadir="$run/mariadb" --socket="$run/mysql.sock" \
  --port=3307 --bind-address=127.0.0.1 --pid-file="$run/mariadbd.pid"
wait_port 3307
sql() { mariadb --no-defaults -uroot -S "$run/mysql.sock" "$@"; }
sql -e "CREATE USER IF NOT EXISTS 'parking'@'127.0.0.1' IDENTIFIED BY 'parking'; GRANT ALL ON ParkingSystem.* TO 'parking'@'127.0.0.1'; GRANT SELECT ON mysql.proc TO 'parking'@'127.0.0.1';"
for f in db/schema.sql db/procedures/*.sql; do [ -f "$f" ] && sql <"$f"; done

start smtp python3 -u -m smtpd -n -c DebuggingServer 127.0.0.1:2525
start standin dotnet stubs/SqlServerStandIn/bin/Release/net10.0/SqlServerStandIn.dll
wait_port 1433
TMPDIR="$run/tmp" MONO_ENV_OPTIONS=--debug start fastcgi fastcgi-mono-server4 /applications=/:"$top/src/" /socket=tcp:127.0.0.1:9000
wait_port 9000
start nginx nginx -p "$top/" -e "$run/nginx-error.log" -c conf/nginx.conf
wait_port 8080
curl -s -o /dev/null http://127.0.0.1:8080/ || true   # the first request starts the application
echo "ParkingSystem: http://127.0.0.1:8080/"
