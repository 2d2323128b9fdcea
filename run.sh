#!/usr/bin/env bash
# bash run.sh test   builds, starts MariaDB and the SQL Server stand-in on an empty velvevanDB, runs the tests
# bash run.sh start  builds, loads velvevanDB and serves the API on http://127.0.0.1:8080 (nginx + mono-fastcgi-server4)
set -euo pipefail
cd "$(dirname "$0")"
mode=${1:?usage: bash run.sh test|start}
logs=${TMPDIR:-/tmp}/api_prilaza
mkdir -p "$logs"

wait_port() { for _ in $(seq 60); do (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return; sleep 1; done; echo "nothing listens on port $1" >&2; exit 1; }

if ! command -v mono fastcgi-mono-server4 nginx mariadb >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mono-fastcgi-server4 nginx-light mariadb-server
fi

mariadb-admin ping >/dev/null 2>&1 || service mariadb start
[ "$mode" = test ] && mariadb -e "DROP DATABASE IF EXISTS velvevanDB"
mariadb < src/Database/velvevanDB.sql

if ! (exec 3<>/dev/tcp/127.0.0.1/1433) 2>/dev/null; then
  dotnet build stubs/SqlServer -o stubs/SqlServer/bin/run -v q -nologo
  setsid nohup dotnet stubs/SqlServer/bin/run/SqlServer.dll 1433 127.0.0.1 >"$logs/sqlserver.log" 2>&1 &
  wait_port 1433
fi

case "$mode" in
  test) dotnet test tests ;;
  start)
    dotnet build src -v q -nologo
    setsid nohup fastcgi-mono-server4 "/applications=/:$PWD/src/" /socket=tcp:127.0.0.1:9000 >"$logs/fastcgi.log" 2>&1 &
    wait_port 9000
    mkdir -p host/logs
    nginx -p "$PWD/host/" -c nginx.conf
    wait_port 8080
    echo "API on http://127.0.0.1:8080/API/PRILAZA/Catalog/GetGenere" ;;
esac
