#!/usr/bin/env bash
# Starts the stand-in for SQL Server: Debian's MariaDB on this machine, installed when missing. It
# creates the MultiChild database and its user (multichild, password multichild) and loads
# db/MultiChild.sql. Safe to run again on a running server.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v mysqld_safe >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld
  chown mysql:mysql /run/mysqld
  setsid mysqld_safe </dev/null >/dev/null 2>&1 &
  for i in $(seq 60); do
    mariadb-admin ping >/dev/null 2>&1 && break
    sleep 1
  done
fi
mariadb <<'SQL'
CREATE DATABASE IF NOT EXISTS MultiChild;
CREATE USER IF NOT EXISTS 'multichild'@'localhost' IDENTIFIED BY 'multichild';
GRANT ALL ON MultiChild.* TO 'multichild'@'localhost';
SQL
mariadb MultiChild < db/MultiChild.sql
