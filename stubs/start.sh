#!/usr/bin/env bash
# Starts what the tests and the example need, each in the background with its log in logs/; safe to run twice:
# PostgreSQL 15 with the role pridetix and example/schema.sql in the databases pridetix (the example's) and
# pridetix_tests (the tests'), the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1:1433, and the example's
# SMTP server (aiosmtpd) on 127.0.0.1:2525.
set -euo pipefail
cd "$(dirname "$0")/.."
mkdir -p logs
PG="Host=127.0.0.1;Username=pridetix;Password=pridetix;Database=pridetix"

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
runuser -u postgres -- psql -qtAc "SELECT 1 FROM pg_roles WHERE rolname = 'pridetix'" | grep -q 1 ||
    runuser -u postgres -- psql -qc "CREATE ROLE pridetix LOGIN PASSWORD 'pridetix'"
for db in pridetix pridetix_tests; do
    runuser -u postgres -- psql -qtAc "SELECT 1 FROM pg_database WHERE datname = '$db'" | grep -q 1 ||
        runuser -u postgres -- createdb -O pridetix "$db"
    PGPASSWORD=pridetix PGOPTIONS='-c client_min_messages=warning' psql -h 127.0.0.1 -U pridetix -d "$db" -q -v ON_ERROR_STOP=1 -f example/schema.sql
done

if ! listening 1433; then
    dotnet build stubs/SqlServer -c Release -o stubs/SqlServer/out > logs/sqlserver-build.log 2>&1 ||
        { cat logs/sqlserver-build.log; exit 1; }
    PG_CONNECTION="$PG" setsid nohup dotnet stubs/SqlServer/out/SqlServer.dll < /dev/null > logs/sqlserver.log 2>&1 &
fi
if ! listening 2525; then
    setsid nohup /usr/bin/python3 -u -m aiosmtpd -n -l 127.0.0.1:2525 < /dev/null > logs/smtp.log 2>&1 &
fi
for i in $(seq 60); do
    listening 1433 && listening 2525 && exit 0
    sleep 1
done
echo "stubs/start.sh: the stand-in or the SMTP server did not start; see logs/" >&2
exit 1
