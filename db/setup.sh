#!/usr/bin/env bash
# Prepares PostgreSQL 15 for the server: installs and starts it where missing or down,
# creates the role manager, the databases game (schema gamedb) and excel (schema excel),
# and loads db/schema.sql. Run as root; it can run twice.
set -euo pipefail
cd "$(dirname "$0")"

[ -d /etc/postgresql/15/main ] || { apt-get update && apt-get install -y postgresql; }
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start

as_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -q "$@"; }
as_postgres -c "DO \$\$ BEGIN IF NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'manager')
                THEN CREATE ROLE manager LOGIN PASSWORD 'manager'; END IF; END \$\$;"
for db in game excel; do
    [ "$(as_postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$db'")" = 1 ] || as_postgres -c "CREATE DATABASE $db OWNER manager"
done

# ExcelSQL starts each upload with DROP SCHEMA excel CASCADE, so the schema must exist.
export PGPASSWORD=manager PGOPTIONS="-c client_min_messages=warning"
psql -v ON_ERROR_STOP=1 -q -h localhost -U manager -d excel -c "CREATE SCHEMA IF NOT EXISTS excel AUTHORIZATION manager"
psql -v ON_ERROR_STOP=1 -q -h localhost -U manager -d game -f schema.sql
