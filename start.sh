#!/usr/bin/env bash
# Starts the OTAC page: MariaDB with db/, the build of lib/, the ING OTAC stand-in (stubs/, port 8081)
# and the site (src/, port 8080), each under mono-fastcgi-server4 behind nginx on 127.0.0.1.
set -e
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
for tool in mcs fastcgi-mono-server4 nginx mariadbd; do
    command -v $tool >/dev/null || MISSING=1
done
if [ -n "$MISSING" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel mono-fastcgi-server4 nginx-light mariadb-server >/dev/null
fi

# What an earlier start left running is stopped first.
pkill -f "$RUN/" || true
while pgrep -f "$RUN/" >/dev/null; do sleep 0.5; done
mkdir -p "$RUN"

[ -d "$RUN/db" ] || mariadb-install-db --user=root --datadir="$RUN/db" >"$RUN/db.log" 2>&1
setsid mariadbd --user=root --datadir="$RUN/db" --socket="$RUN/db.sock" --pid-file="$RUN/db.pid" --port=3307 \
    --bind-address=127.0.0.1 --skip-name-resolve --sql-mode=NO_BACKSLASH_ESCAPES >>"$RUN/db.log" 2>&1 < /dev/null &
until mariadb --socket="$RUN/db.sock" -e "SELECT 1" >/dev/null 2>&1; do sleep 0.5; done
mariadb --socket="$RUN/db.sock" < db/pg.sql

dotnet build lib -v q --nologo
ln -sfn ../src/bin stubs/bin

PORT=8080
echo "user root; pid $RUN/nginx.pid; error_log $RUN/nginx.log; events {} http { access_log off;" > "$RUN/nginx.conf"
for APP in src stubs; do
    setsid fastcgi-mono-server4 --applications=/:"$ROOT/$APP" --socket=unix --filename="$RUN/$APP.sock" \
        >"$RUN/$APP.log" 2>&1 < /dev/null &
    echo "server { listen 127.0.0.1:$PORT; root $ROOT/$APP; location / { include /etc/nginx/fastcgi_params;
        fastcgi_param PATH_INFO \"\"; fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        fastcgi_pass unix:$RUN/$APP.sock; } }" >> "$RUN/nginx.conf"
    PORT=$((PORT + 1))
done
echo "}" >> "$RUN/nginx.conf"
nginx -p "$RUN/" -c "$RUN/nginx.conf"

URL="http://127.0.0.1:8080/RequestING.aspx?UserID=C1001&BankID=ING&TransactionRefNo=&IsValidHold=false&Amount=1500.00&BankName=ING&ProductName=Term+Loan&ExpiryDate=31/12/2027&INGHoldRelease=HOLD"
# The first request compiles the page.
until curl -sf -o /dev/null "$URL"; do sleep 1; done
echo "Open: $URL"
