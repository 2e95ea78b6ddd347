#!/usr/bin/env bash
# Builds and starts everything and leaves it running: MariaDB with the procedures of db/, the
# SQL Server stand-in (stubs/SqlServer), the Google Directions stand-in (stubs/GoogleMaps),
# and the site under fastcgi-mono-server4 behind nginx.
# FRESH=1 creates the database afresh from db/ (the tests do); otherwise it is made only when missing.
set -e
cd "$(dirname "$0")"
root=$(pwd)
run="$root/.run"
mkdir -p "$run"

dotnet build src -nologo -v q
dotnet build stubs/SqlServer -nologo -v q
dotnet build stubs/GoogleMaps -nologo -v q

# Stop what an earlier start left running.
for pidfile in "$run"/*.pid; do
  [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null || true
  rm -f "$pidfile"
done
sleep 1

service mariadb start >/dev/null
if [ "$FRESH" = 1 ] || ! mariadb -e "USE APIDelivery" 2>/dev/null; then
  mariadb -e "DROP DATABASE IF EXISTS APIDelivery; CREATE DATABASE APIDelivery CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
    CREATE USER IF NOT EXISTS 'delivery'@'localhost' IDENTIFIED BY 'delivery';
    GRANT ALL ON APIDelivery.* TO 'delivery'@'localhost';"
  cat db/*.sql | mariadb APIDelivery
fi

dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll >"$run/sqlserver.log" 2>&1 &
echo $! >"$run/sqlserver.pid"

dotnet stubs/GoogleMaps/bin/Debug/net10.0/GoogleMaps.dll >"$run/googlemaps.log" 2>&1 &
echo $! >"$run/googlemaps.pid"

fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 >"$run/fastcgi.log" 2>&1 &
echo $! >"$run/fastcgi.pid"

cat >"$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:8080;
    root $root/src;
    location / {
      fastcgi_pass 127.0.0.1:9000;
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
    }
  }
}
CONF
nginx -c "$run/nginx.conf"

for _ in $(seq 120); do
  curl -sf -o /dev/null http://127.0.0.1:8080/ && break
  sleep 1
done
curl -sf -o /dev/null http://127.0.0.1:8080/
echo "APIDelivery is running at http://127.0.0.1:8080"
