#!/bin/sh
# Starts MariaDB if it is not running, loads database.sql, builds the site and serves the page at
# http://127.0.0.1:8080/GenericRoutines/Import/GenericImport.aspx
set -e
cd "$(dirname "$0")"
mariadb-admin ping >/dev/null 2>&1 || service mariadb start
mariadb < database.sql
dotnet build src
nginx -p "$PWD" -c nginx.conf -s stop 2>/dev/null || true
pkill -f fastcgi-mono-server4 || true
nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > /tmp/genericimport-mono.log 2>&1 &
nginx -p "$PWD" -c nginx.conf
curl -sf --retry 30 --retry-connrefused --retry-all-errors -o /dev/null http://127.0.0.1:8080/GenericRoutines/Import/GenericImport.aspx
