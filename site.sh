#!/usr/bin/env bash
# ./site.sh start: installs what is missing, loads a fresh database with the sample data, builds and starts the site.
# ./site.sh test: the same, then runs the tests against the started site.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
run=/tmp/inventory-site
port=8080

missing=""
command -v mono >/dev/null && [ -e /usr/lib/mono/4.5/mcs.exe ] || missing="$missing mono-devel"
command -v fastcgi-mono-server4 >/dev/null || missing="$missing mono-fastcgi-server4"
command -v nginx >/dev/null || missing="$missing nginx-light"
command -v mariadbd >/dev/null || missing="$missing mariadb-server"
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

# MariaDB, and a fresh database with the schema and the sample data
mysqladmin ping >/dev/null 2>&1 || service mariadb start >/dev/null
mysql -e "DROP DATABASE IF EXISTS inventory; CREATE DATABASE inventory CHARACTER SET utf8mb4;
  CREATE USER IF NOT EXISTS 'inventory'@'127.0.0.1' IDENTIFIED BY 'inventory'; GRANT ALL ON inventory.* TO 'inventory'@'127.0.0.1';"
mysql inventory < db/schema.sql
mysql inventory < db/sample.sql

dotnet build lib -nologo -v q

# fastcgi-mono-server4 behind nginx on 127.0.0.1
mkdir -p $run
[ -f $run/nginx.pid ] && nginx -p $run -c $run/nginx.conf -s stop 2>/dev/null || true
while pkill -f fastcgi-mono-server4; do sleep 1; done
cat > $run/nginx.conf <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log off;
  server {
    listen 127.0.0.1:$port;
    root $root/src;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:9000;
    }
  }
}
CONF
MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:$root/src/ /socket=tcp:127.0.0.1:9000 > $run/fastcgi.log 2>&1 &
nginx -p $run -c $run/nginx.conf

url="http://127.0.0.1:$port/DocumentTemplate_EditMultiMaterials.aspx?Action=6&documentTypeID=39&DocumentID=2&DocumentShopID=1&InvenID=1&LangID=1"
for i in $(seq 60); do curl -sf -o /dev/null "$url" && break; sleep 1; done

if [ "${1:-start}" = test ]; then
  dotnet test tests -nologo
else
  echo "Open $url"
fi
