#!/usr/bin/env bash
# Starts the data service here, as it is served in production: its site folder WcfDataService (built
# by dotnet build, copied to $RUN/site) in fastcgi-mono-server4 behind nginx on
# http://127.0.0.1:8012/WcfDataService/ (DataService.svc, HtmlDataService.svc, MetricsMartDataService.svc,
# InsightApi.svc, DataServiceExt.svc, Authentication.svc) and the stand-in activation service (stubs/ActivationService,
# refuses every request) at /ActivationService/ActivationService.svc; admin database "wcfdataservice" on MariaDB
# 127.0.0.1, user insight. Administrator's password on a new database: $1 (default "password").
# The installer's step (017 InstallProgress) is done here once: a missing admin database is created
# from 007's script (ConnectionManager.CreateInsightDBFromScript); the service itself brings it to the
# current version at its start (InsightServiceProvider: DBVersionUpdater.SimpleUpdateInsightBase).
# Stop: nginx -p $RUN/ -c nginx.conf -s stop; kill $(cat $RUN/fastcgi.pid)
set -eu
cd "$(dirname "$0")/.."
RUN=${RUN:-/tmp/wcfdataservice}
DB=${DB:-wcfdataservice}
bash .ci/start-db
dotnet build 012_WcfDataService/WcfDataService.csproj | grep -E " error |Build succeeded"
dotnet build stubs/ActivationService/ActivationService.csproj | grep -E " error |Build succeeded"
rm -rf "$RUN" && mkdir -p "$RUN/files" && cp -r 012_WcfDataService/bin/Debug/site "$RUN/site"
cp -r stubs/ActivationService/bin/Debug/site "$RUN/activation"
sed -i -e "s|Database=wcfdataservice;|Database=$DB;|" -e "s|/tmp/wcfdataservice/files|$RUN/files|g" \
       -e "s|key=\"Insight.Password\" value=\"\"|key=\"Insight.Password\" value=\"${1:-password}\"|" "$RUN/site/Web.config"
if [ -z "$(mysql --protocol=socket -uroot -N -e "SHOW DATABASES LIKE '$DB'")" ]; then
  (cd "$RUN/site/bin" && MONO_IOMAP=all csharp -r:./IxbeDor.Insight.ApplicationResources.dll -r:./IxbeDor.Insight.Common.dll \
    -r:./IxbeDor.Insight.DBCore.dll -r:./IxbeDor.Insight.DataBaseManager.dll -e "
    IxbeDor.Insight.Common.GlobalServiceProvider.RegisterService<IxbeDor.Insight.Common.ISettingsManager>(new IxbeDor.Insight.Common.FileConfigurationSettingsManager());
    IxbeDor.Insight.ApplicationResources.FileDataProvider.SetCurrentAssemblyPath(System.IO.Directory.GetCurrentDirectory(), false);
    IxbeDor.Insight.DataBaseManager.ConnectionManager.CreateInsightDBFromScript(new IxbeDor.Insight.DBCore.ConnectionInformation(
      \"MySql 5\", \"cn\", \"Server=127.0.0.1;Port=3306;Database=$DB;Uid=insight;Pwd=insight;\"), \"$DB\", true);" >/dev/null)
fi
cat > "$RUN/nginx.conf" <<CONF
pid nginx.pid; error_log error.log;
events { worker_connections 64; }
http {
  access_log off; client_body_temp_path tmp; fastcgi_temp_path tmp; proxy_temp_path tmp; uwsgi_temp_path tmp; scgi_temp_path tmp;
  client_max_body_size 0;
  server {
    listen 127.0.0.1:8012;
    location /WcfDataService/ {
      alias $RUN/site/;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$request_filename;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:9012;
    }
    location /ActivationService/ {
      alias $RUN/activation/;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$request_filename;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:9012;
    }
  }
}
CONF
MONO_IOMAP=all nohup fastcgi-mono-server4 --applications=/WcfDataService:"$RUN/site",/ActivationService:"$RUN/activation" --socket=tcp:127.0.0.1:9012 > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -p "$RUN/" -c nginx.conf -e error.log
echo "http://127.0.0.1:8012/WcfDataService/DataService.svc (and HtmlDataService.svc, Authentication.svc, …; log: $RUN/site/App_Data/Logs/dataservice.log)"
