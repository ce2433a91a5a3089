#!/usr/bin/env bash
# Starts the six sites of 036 here, as they are served in production: each site folder (built by
# dotnet build, copied to $RUN/<site>) in one fastcgi-mono-server4 behind nginx: the portal on
# http://127.0.0.1:8036/Insight/, the others each at the root of its own port: Admin :8037, DataLoad :8038,
# Viewer :8039, Studio :8040, ThemeManager :8041. Their code reads the portal's files at
# Server.MapPath("/Insight"), and Mono maps no path outside the application: so each of the five is the
# root application of its port, with an Insight link to the portal's folder, and its /Insight/ is the portal.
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
SITES="Insight:Insight:8036 Admin:Admin:8037 DataLoad:DataLoad:8038 InsightViewer:Viewer:8039 Studio:Studio:8040 ThemeManager:ThemeManager:8041"
rm -rf "$RUN" && mkdir -p "$RUN"
FASTCGI='include /etc/nginx/fastcgi_params; fastcgi_param SCRIPT_FILENAME $request_filename; fastcgi_param PATH_INFO ""; fastcgi_pass 127.0.0.1:9036;'
APPS="/Insight:$RUN/Insight"
SERVERS="
  server {
    listen 127.0.0.1:8036;
    location /Insight/ { alias $RUN/Insight/; $FASTCGI }
  }"
for site in $SITES; do
  IFS=: read -r project folder port <<< "$site"
  dotnet build 036_Insight/src/$project/$project.csproj | grep -E " error |Build succeeded"
  cp -r 036_Insight/src/$project/bin/Debug/site "$RUN/$folder"
  [ "$project" = Insight ] && continue
  ln -s "$RUN/Insight" "$RUN/$folder/Insight"
  APPS="$APPS,*:$port:/:$RUN/$folder"
  SERVERS="$SERVERS
  server {
    listen 127.0.0.1:$port;
    location / { root $RUN/$folder; $FASTCGI }
    location /Insight/ { proxy_pass http://127.0.0.1:8036; }
  }"
done
cat > "$RUN/nginx.conf" <<CONF
pid nginx.pid; error_log error.log;
events { worker_connections 64; }
http {
  access_log off; client_body_temp_path tmp; fastcgi_temp_path tmp; proxy_temp_path tmp; uwsgi_temp_path tmp; scgi_temp_path tmp;$SERVERS
}
CONF
MONO_IOMAP=all nohup fastcgi-mono-server4 --applications="$APPS" --socket=tcp:127.0.0.1:9036 > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -p "$RUN/" -c nginx.conf -e error.log
echo "http://127.0.0.1:8036/Insight/, Admin :8037, DataLoad :8038, Viewer :8039, Studio :8040, ThemeManager :8041 (logs: $RUN/<site>/App_Data/Logs/)"
