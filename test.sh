#!/usr/bin/env bash
# Makes the test database RowsTest afresh from sql/schema.sql and runs the tests (under Mono).
set -euo pipefail
cd "$(dirname "$0")"
mysqladmin ping >/dev/null 2>&1 || service mariadb start
mysql -e "DROP DATABASE IF EXISTS RowsTest; CREATE DATABASE RowsTest;
    CREATE USER IF NOT EXISTS 'rows'@'localhost' IDENTIFIED BY 'rows'; GRANT ALL ON RowsTest.* TO 'rows'@'localhost'"
mysql RowsTest < sql/schema.sql
dotnet test tests/Rows.Tests.csproj
