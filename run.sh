#!/usr/bin/env bash
# Builds the site and serves it at http://127.0.0.1:8080/ until stopped (Ctrl+C).
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q
(cd src && npm install --no-audit --no-fund)
mkdir -p nginx/tmp
trap 'kill 0' EXIT
fastcgi-mono-server4 --applications=/:src --socket=tcp:127.0.0.1:9000 &
nginx -p nginx -c nginx.conf -e stderr -g 'daemon off;' &
wait
