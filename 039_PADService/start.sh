#!/usr/bin/env bash
# Starts the capture listener service here, as it is served in production: its site folder (built
# by dotnet build, copied to $RUN/site, login $1/$2, databases padstage/padinsight/padcapture on
# MariaDB 127.0.0.1, user pad) in fastcgi-mono-server4 behind nginx on http://127.0.0.1:8039.
# Stop: nginx -p $RUN/ -c nginx.conf -s stop; kill $(cat $RUN/fastcgi.pid)
set -eu
cd "$(dirname "$0")/.."
RUN=${RUN:-/tmp/padservice}
bash .ci/start-db
mysql --protocol=socket -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS padstage; CREATE DATABASE IF NOT EXISTS padinsight; CREATE DATABASE IF NOT EXISTS padcapture;
CREATE USER IF NOT EXISTS 'pad'@'127.0.0.1' IDENTIFIED BY 'pad';
GRANT ALL ON padstage.* TO 'pad'@'127.0.0.1'; GRANT ALL ON padinsight.* TO 'pad'@'127.0.0.1'; GRANT ALL ON padcapture.* TO 'pad'@'127.0.0.1';
SQL
mysql --protocol=socket -uroot padinsight < 039_PADService/Schema/MySql/InsightData.sql
mysql --protocol=socket -uroot padcapture < 039_PADService/Schema/MySql/Capture.sql
dotnet build 039_PADService/PADService.csproj | grep -E " error |Build succeeded"
rm -rf "$RUN" && mkdir -p "$RUN" && cp -r 039_PADService/bin/Debug/site "$RUN/site"
sed -i -e "s|key=\"Login\" value=\"\"|key=\"Login\" value=\"${1:-capture}\"|" \
       -e "s|key=\"Password\" value=\"\"|key=\"Password\" value=\"${2:-secret}\"|" "$RUN/site/web.config"
cat > "$RUN/nginx.conf" <<EOF
pid nginx.pid; error_log error.log;
events { worker_connections 64; }
http {
  access_log off; client_body_temp_path tmp; fastcgi_temp_path tmp; proxy_temp_path tmp; uwsgi_temp_path tmp; scgi_temp_path tmp;
  server {
    listen 127.0.0.1:8039;
    location /GaltarixAnalyticsForCapture/ {
      alias $RUN/site/;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$request_filename;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:9039;
    }
  }
}
EOF
MONO_IOMAP=all nohup fastcgi-mono-server4 --applications=/GaltarixAnalyticsForCapture:"$RUN/site" --socket=tcp:127.0.0.1:9039 > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -p "$RUN/" -c nginx.conf -e error.log
echo "http://127.0.0.1:8039/GaltarixAnalyticsForCapture/eventListener.svc and .../API/api.svc (log: $RUN/site/App_Data/Logs/listener.log)"
