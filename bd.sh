#!/usr/bin/env bash
# Prepara la base de datos de la biblioteca: instala PostgreSQL si falta, lo arranca, da al
# usuario postgres la clave de la cadena de conexión por defecto de Modelo.INIT, (re)crea la
# base init y carga src/Modelo/INIT.sql. Se ejecuta como root.
set -euo pipefail
cd "$(dirname "$0")"
command -v pg_lsclusters >/dev/null || { apt-get update && apt-get install -y postgresql; }
read -r version cluster _ < <(pg_lsclusters -h | head -n 1)
pg_ctlcluster "$version" "$cluster" status >/dev/null || pg_ctlcluster "$version" "$cluster" start
until pg_isready -q -h localhost; do sleep 1; done
psql_postgres() { runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 "$@"; }
psql_postgres -c "ALTER USER postgres PASSWORD 'postgres'"
psql_postgres -c "DROP DATABASE IF EXISTS init WITH (FORCE)"
psql_postgres -c "CREATE DATABASE init"
psql_postgres -d init < src/Modelo/INIT.sql
