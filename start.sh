#!/usr/bin/env bash
# Builds the service and serves it at http://127.0.0.1:$PORT/XInternetWebService.asmx (PORT: 8080 unless set),
# with fastcgi-mono-server4 behind nginx and MariaDB as the database. Ctrl-C stops it.
set -euo pipefail
cd "$(dirname "$0")"
PORT=${PORT:-8080}
FASTCGI_PORT=$((PORT + 1))
mysqladmin ping >/dev/null 2>&1 || service mariadb start
mysql -e "CREATE DATABASE IF NOT EXISTS \`Rows\`; CREATE USER IF NOT EXISTS 'rows'@'localhost' IDENTIFIED BY 'rows'; GRANT ALL ON \`Rows\`.* TO 'rows'@'localhost'"
mysql Rows -e "SELECT 1 FROM DispatchConfiguration" >/dev/null 2>&1 || mysql Rows < sql/schema.sql
dotnet build src/Rows.csproj

run=$PWD/.run
mkdir -p "$run"
cat > "$run/nginx.conf" <<CONF
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    server {
        listen 127.0.0.1:$PORT;
        root $PWD/src;
        location / {
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
(cd src && exec fastcgi-mono-server4 /applications=/:. /socket=tcp:127.0.0.1:$FASTCGI_PORT) &
trap 'kill $! 2>/dev/null' EXIT
echo "Serving http://127.0.0.1:$PORT/XInternetWebService.asmx"
nginx -c "$run/nginx.conf" -g 'daemon off;'
