#!/usr/bin/env bash
# Builds and starts the site on 127.0.0.1:$PORT (default 8080): PostgreSQL with a fresh database made from
# stubs/kaseya.sql then src/solveren.sql, the RA server stand-in, Mono's FastCGI server and nginx.
# The processes' ids are kept in $RUN_DIR (default .run/); stop.sh ends them.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$(pwd)
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-$((PORT + 1))}
RUN_DIR=${RUN_DIR:-$ROOT/.run}
export RUN_DIR

bash stop.sh 2>/dev/null || true
mkdir -p "$RUN_DIR/nginx" src/App_Data src/SOLVEREN/profiles src/SOLVEREN/dashparts
dotnet build src/Security.csproj -nologo -v q

pg_ctlcluster 15 main start 2>/dev/null || pg_ctlcluster 15 main status >/dev/null
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 <<'SQL'
DROP DATABASE IF EXISTS ksubscribers WITH (FORCE);
SELECT 'CREATE ROLE kaseya LOGIN PASSWORD ''kaseya''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'kaseya') \gexec
CREATE DATABASE ksubscribers OWNER kaseya;
SQL
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -d ksubscribers -f stubs/kaseya.sql -f src/solveren.sql -c "
GRANT ALL ON SCHEMA dbo, tree, solveren TO kaseya;
GRANT ALL ON ALL TABLES IN SCHEMA dbo, tree, solveren TO kaseya;
GRANT ALL ON ALL SEQUENCES IN SCHEMA solveren TO kaseya;
INSERT INTO solveren.ServerSettings (ServerAddress, ServerPort, ServerPassword) VALUES ('localhost', 2846, '');"

# The RA server stand-in starts from its sample state (see stubs/EraApiWrapper.cs)
cp stubs/ra-server.xml src/App_Data/ra-server.xml

nohup fastcgi-mono-server4 /applications=/:"$ROOT/src" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" > "$RUN_DIR/fastcgi.log" 2>&1 &
echo $! > "$RUN_DIR/fastcgi.pid"

cat > "$RUN_DIR/nginx.conf" <<CONF
daemon off;
pid $RUN_DIR/nginx/nginx.pid;
error_log $RUN_DIR/nginx/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $RUN_DIR/nginx/body;
    fastcgi_temp_path $RUN_DIR/nginx/fastcgi;
    proxy_temp_path $RUN_DIR/nginx/proxy;
    uwsgi_temp_path $RUN_DIR/nginx/uwsgi;
    scgi_temp_path $RUN_DIR/nginx/scgi;
    client_max_body_size 10m;
    server {
        listen 127.0.0.1:$PORT;
        root $ROOT/src;
        location / {
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
nohup nginx -c "$RUN_DIR/nginx.conf" -p "$RUN_DIR/nginx" > "$RUN_DIR/nginx/nginx.log" 2>&1 &
echo $! > "$RUN_DIR/nginx.pid"

# The first request compiles the pages.
for i in $(seq 1 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$PORT/SOLVEREN/SE_Alerts.aspx" || true)
    [ "$code" = 200 ] && break
    sleep 1
done
[ "$code" = 200 ] || { echo "The site did not start: see $RUN_DIR/fastcgi.log" >&2; exit 1; }

for page in ME_Dashboard ME_Endpoints ME_Threats SE_Alerts SE_Profiles; do
    echo "http://127.0.0.1:$PORT/SOLVEREN/$page.aspx"
done
