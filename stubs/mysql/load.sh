#!/usr/bin/env bash
# Starts MariaDB, the stand-in for the vendor's judgement server, when it is not running, and
# (re)loads the sample tables into the database and user that AppConstants.MySqlConnectionString
# names (talromex on localhost).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)

if ! mysqladmin ping --silent 2>/dev/null; then
    service mariadb start >/dev/null
fi

mysql -u root <<'SQL'
CREATE DATABASE IF NOT EXISTS talromex CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'talromex'@'localhost' IDENTIFIED BY 'talromex';
CREATE USER IF NOT EXISTS 'talromex'@'127.0.0.1' IDENTIFIED BY 'talromex';
GRANT ALL ON talromex.* TO 'talromex'@'localhost';
GRANT ALL ON talromex.* TO 'talromex'@'127.0.0.1';
SQL
mysql -u root talromex < "$here/judgements.sql"
