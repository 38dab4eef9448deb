#!/usr/bin/env bash
# Builds the connector, lays it out in the example site and serves the site on
# http://127.0.0.1:$PORT/ (8080 unless set) through nginx in front of fastcgi-mono-server4.
# Ctrl-C, or ending this script, stops both.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
site=$here/site
port=${PORT:-8080}
fastcgi_port=${FASTCGI_PORT:-9000}

dotnet build "$here/.." -nologo -v q
mkdir -p "$site/bin" "$site/Plugins"
cp "$here"/../EPiServerOMAConnector9/bin/Debug/net48/*.dll "$here"/../Alvitec.Episerver.Addons.EpiserverConnector/bin/Debug/net48/Alvitec.*.dll "$site/bin/"
cp "$here/../Alvitec.Episerver.Addons.EpiserverConnector/src/AlvitecEpiserverConnector.svc" "$site/"
cp "$here/../Alvitec.Episerver.Addons.EpiserverConnector/src/AlvitecEpiserverConnector.aspx" "$site/Plugins/"

run=$(mktemp -d)
cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    server {
        listen 127.0.0.1:$port;
        root $site;
        location / {
            fastcgi_pass 127.0.0.1:$fastcgi_port;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF

# The site's working directory is its root: migrated templates are written relative to it.
cd "$site"
fastcgi-mono-server4 /applications=/:"$site"/ /socket=tcp:127.0.0.1:$fastcgi_port &
mono_pid=$!
nginx -c "$run/nginx.conf" -g 'daemon off;' &
nginx_pid=$!
trap 'kill $mono_pid $nginx_pid 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
echo "Serving http://127.0.0.1:$port/ (Ctrl-C stops)"
wait
