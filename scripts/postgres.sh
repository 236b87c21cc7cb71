#!/usr/bin/env bash
# Installs PostgreSQL from Debian's packages when it is missing, starts it, and creates the role and
# the databases that src/appsettings.json and the tests name (evrenia, evrenia_test).
set -euo pipefail
if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
service postgresql start
for i in $(seq 1 30); do pg_isready -q -h localhost && break; sleep 1; done
as_postgres() { runuser -u postgres -- "$@"; }
if [ -z "$(as_postgres psql -tAc "SELECT 1 FROM pg_roles WHERE rolname = 'evrenia'")" ]; then
	echo "CREATE ROLE evrenia LOGIN CREATEDB PASSWORD :'password'" | as_postgres psql -v password=evrenia
fi
for db in evrenia evrenia_test; do
	[ -n "$(as_postgres psql -tAc "SELECT 1 FROM pg_database WHERE datname = '$db'")" ] || as_postgres createdb -O evrenia "$db"
done
