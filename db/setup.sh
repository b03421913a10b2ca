#!/bin/bash
# Starts the machine's PostgreSQL, creates the project's role and database if absent and loads
# the sample (db/sample.sql). Safe to run twice.
set -e
cd "$(dirname "$0")"
if ! command -v pg_lsclusters >/dev/null || [ -z "$(pg_lsclusters -h)" ]; then
    apt-get update && apt-get install -y postgresql
fi
read -r version cluster port status _ < <(pg_lsclusters -h | head -n 1)
[ "$status" = online ] || pg_ctlcluster "$version" "$cluster" start
pg() { runuser -u postgres -- psql -p "$port" -qtAc "$1"; }
[ "$(pg "SELECT 1 FROM pg_roles WHERE rolname = 'clustering'")" = 1 ] || pg "CREATE ROLE clustering LOGIN PASSWORD 'clustering'"
[ "$(pg "SELECT 1 FROM pg_database WHERE datname = 'clustering'")" = 1 ] || pg "CREATE DATABASE clustering OWNER clustering"
PGPASSWORD=clustering psql -q -h localhost -p "$port" -U clustering -d clustering -v ON_ERROR_STOP=1 -f sample.sql
