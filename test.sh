#!/usr/bin/env bash
# Builds the add-in, the ArcObjects stand-in, the example and the tests, and runs the tests under
# Mono against a throwaway PostgreSQL 15 + PostGIS cluster on 127.0.0.1. Installs what is missing.
set -euo pipefail
cd "$(dirname "$0")"

missing=()
for package in mono-devel postgresql-15-postgis-3; do
    dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
done
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y "${missing[@]}"
fi

pgbin=/usr/lib/postgresql/15/bin
port=${RUIAN_TEST_PORT:-54329}
cluster=$(mktemp -d)
chown postgres "$cluster"
as_postgres() { runuser -u postgres -- "$@"; }
as_postgres "$pgbin/initdb" -D "$cluster/data" -U postgres -A trust >/dev/null
as_postgres "$pgbin/pg_ctl" -D "$cluster/data" -l "$cluster/log" -w \
    -o "-c listen_addresses=127.0.0.1 -p $port -k $cluster" start >/dev/null
trap 'as_postgres "$pgbin/pg_ctl" -D "$cluster/data" -m fast -w stop >/dev/null; rm -rf "$cluster"' EXIT
as_postgres psql -h 127.0.0.1 -p "$port" -q -c "CREATE DATABASE ruian_test"

export RUIAN_TEST_DB="Host=127.0.0.1;Port=$port;Username=postgres;Database=ruian_test"
export MONO_IOMAP=all
dotnet build RUIANSearchAddin.sln
dotnet test RUIANSearchAddin.sln --no-build
