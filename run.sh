#!/bin/bash
# ./run.sh        build, start MariaDB, fastcgi-mono-server4 and nginx, print the site's address
# ./run.sh stop   stop what was started
# ./run.sh test   start, run the tests, stop; exits with the tests' code
set -u
ROOT="$(cd "$(dirname "$0")" && pwd)"
RUN="$ROOT/.run"
DBPASS=wa-local-pass

stop() {
    [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null
    [ -f "$RUN/fastcgi.pid" ] && kill "$(cat "$RUN/fastcgi.pid")" 2>/dev/null
    [ -S "$RUN/mysqld.sock" ] && mysqladmin -uroot --socket="$RUN/mysqld.sock" shutdown 2>/dev/null
    rm -f "$RUN/nginx.pid" "$RUN/fastcgi.pid"
}

start() {
    mkdir -p "$RUN/client_body" "$RUN/fastcgi_temp" /tmp/wa-mail "$ROOT/src/uploads/photos"
    dotnet build "$ROOT/Account.sln" -nologo -v q || exit 1

    if [ ! -d "$RUN/data" ]; then
        mariadb-install-db --datadir="$RUN/data" --user=root --auth-root-authentication-method=socket >"$RUN/db-install.log" 2>&1 || exit 1
    fi
    mysqld_safe --datadir="$RUN/data" --socket="$RUN/mysqld.sock" --port=3306 --bind-address=127.0.0.1 \
        --user=root --pid-file="$RUN/mysqld.pid" --log-error="$RUN/mysqld.log" >/dev/null 2>&1 &
    for i in $(seq 60); do mysqladmin -uroot --socket="$RUN/mysqld.sock" ping >/dev/null 2>&1 && break; sleep 1; done
    mysql -uroot --socket="$RUN/mysqld.sock" <<SQL || exit 1
CREATE DATABASE IF NOT EXISTS wa DEFAULT CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'wa'@'127.0.0.1' IDENTIFIED BY '$DBPASS';
GRANT ALL ON wa.* TO 'wa'@'127.0.0.1';
SQL
    mysql -uroot --socket="$RUN/mysqld.sock" wa <"$ROOT/db/schema.sql" || exit 1

    MONO_IOMAP=all fastcgi-mono-server4 "/applications=/:$ROOT/src,/sina:$ROOT/stubs/sina" \
        /socket=tcp:127.0.0.1:9000 >"$RUN/fastcgi.log" 2>&1 &
    echo $! >"$RUN/fastcgi.pid"
    sed -e "s#@ROOT@#$ROOT#g" -e "s#@RUN@#$RUN#g" "$ROOT/nginx.conf" >"$RUN/nginx.conf"
    nginx -c "$RUN/nginx.conf" -p "$RUN" || exit 1
    for i in $(seq 120); do
        [ "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/Account/Login.aspx)" = 200 ] && break
        sleep 1
    done
    echo "http://127.0.0.1:8080/Account/Login.aspx"
}

case "${1:-}" in
    stop) stop ;;
    test)
        stop; start
        dotnet test "$ROOT/tests/Account.Tests" -nologo
        rc=$?
        stop
        exit $rc ;;
    *) start ;;
esac
