#!/usr/bin/env bash
# Starts the six sites of 036 here, as they are served in production: each site folder (built by
# dotnet build, copied to $RUN/<site>) in one fastcgi-mono-server4 behind nginx on
# http://127.0.0.1:8036: /Insight (portal), /Admin, /DataLoad, /Viewer, /Studio, /ThemeManager.
# Their Web.config points them at the data service (012) on http://127.0.0.1:8012/WcfDataService/: when
# nothing answers there yet, it is started first by 012_WcfDataService/start.sh (its files in $SERVICE_RUN,
# default /tmp/wcfdataservice; $1 = the administrator's password of a new admin database).
# Stop: nginx -p $RUN/ -c nginx.conf -s stop; kill $(cat $RUN/fastcgi.pid) (and the same in $SERVICE_RUN)
set -eu
cd "$(dirname "$0")/.."
if [ -f 012_WcfDataService/start.sh ] && ! (exec 3<>/dev/tcp/127.0.0.1/8012) 2>/dev/null; then
  RUN=${SERVICE_RUN:-/tmp/wcfdataservice} bash 012_WcfDataService/start.sh "$@"
fi
RUN=${RUN:-/tmp/insight-sites}
SITES="Insight:Insight Admin:Admin DataLoad:DataLoad InsightViewer:Viewer Studio:Studio ThemeManager:ThemeManager"
rm -rf "$RUN" && mkdir -p "$RUN"
APPS=""; LOCATIONS=""
for site in $SITES; do
  project=${site%%:*}; path=${site##*:}
  dotnet build 036_Insight/src/$project/$project.csproj | grep -E " error |Build succeeded"
  cp -r 036_Insight/src/$project/bin/Debug/site "$RUN/$path"
  APPS="$APPS${APPS:+,}/$path:$RUN/$path"
  LOCATIONS="$LOCATIONS
    location /$path/ {
      alias $RUN/$path/;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$request_filename;
      fastcgi_param PATH_INFO \"\";
      fastcgi_pass 127.0.0.1:9036;
    }"
done
cat > "$RUN/nginx.conf" <<CONF
pid nginx.pid; error_log error.log;
events { worker_connections 64; }
http {
  access_log off; client_body_temp_path tmp; fastcgi_temp_path tmp; proxy_temp_path tmp; uwsgi_temp_path tmp; scgi_temp_path tmp;
  server {
    listen 127.0.0.1:8036;$LOCATIONS
  }
}
CONF
MONO_IOMAP=all nohup fastcgi-mono-server4 --applications="$APPS" --socket=tcp:127.0.0.1:9036 > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -p "$RUN/" -c nginx.conf -e error.log
echo "http://127.0.0.1:8036/Insight/ /Admin/ /DataLoad/ /Viewer/ /Studio/ /ThemeManager/ (logs: $RUN/<site>/App_Data/Logs/)"
