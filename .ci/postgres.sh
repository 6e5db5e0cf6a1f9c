#!/usr/bin/env bash
# CI: starts the local PostgreSQL cluster and prepares the test database `ralrarix_test` for the
# ODBC tests of part 005 (OdbcDbSystem over unixODBC + psqlODBC). Run as root; safe to run again.
# Last line printed: the export line of RALRARIX_ODBC the tests read.
set -euo pipefail

PG_ROLE=ralrarix
PG_PWD=ralrarix_test
PG_DB=ralrarix_test

# 1. start the cluster (Debian: the first installed version, cluster "main")
PG_VER=$(ls /usr/lib/postgresql | sort -V | tail -1)
if ! pg_lsclusters -h 2>/dev/null | awk -v v="$PG_VER" '$1==v && $2=="main"' | grep -q online; then
  if ! pg_lsclusters -h 2>/dev/null | awk -v v="$PG_VER" '$1==v && $2=="main"' | grep -q .; then
    pg_createcluster "$PG_VER" main >/dev/null
  fi
  pg_ctlcluster "$PG_VER" main start >/dev/null 2>&1 || service postgresql start >/dev/null 2>&1
fi
for _ in $(seq 1 30); do
  pg_isready -q -h 127.0.0.1 -p 5432 && break
  sleep 1
done

# 2. role and database (idempotent)
psql_pg() { su postgres -c "psql -q -X -v ON_ERROR_STOP=1 -tA -c \"$1\"" ; }
if [ "$(psql_pg "SELECT 1 FROM pg_roles WHERE rolname='$PG_ROLE'")" != 1 ]; then
  psql_pg "CREATE ROLE $PG_ROLE LOGIN PASSWORD '$PG_PWD'" >/dev/null
fi
if [ "$(psql_pg "SELECT 1 FROM pg_database WHERE datname='$PG_DB'")" != 1 ]; then
  psql_pg "CREATE DATABASE $PG_DB OWNER $PG_ROLE ENCODING 'UTF8' TEMPLATE template0" >/dev/null
fi

# 3. ODBC driver registration (odbc-postgresql registers itself; do it if missing)
if ! odbcinst -q -d -n "PostgreSQL Unicode" >/dev/null 2>&1; then
  DRV=$(find /usr/lib -name psqlodbcw.so 2>/dev/null | head -1)
  printf '[PostgreSQL Unicode]\nDescription=PostgreSQL ODBC driver (Unicode version)\nDriver=%s\n' "$DRV" > /tmp/psqlodbc.ini
  odbcinst -i -d -f /tmp/psqlodbc.ini >/dev/null
  rm -f /tmp/psqlodbc.ini
fi

echo "export RALRARIX_ODBC=\"Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=$PG_DB;Uid=$PG_ROLE;Pwd=$PG_PWD;\""
