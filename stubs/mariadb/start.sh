#!/bin/bash
# Starts the machine's MariaDB server (Debian's mariadb-server) if it is not running yet, and
# makes sure the project's database user exists. Used by every start script that needs MariaDB.
set -e
if ! mysqladmin ping --silent >/dev/null 2>&1; then
  service mariadb start > /dev/null
  for i in $(seq 1 30); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi
mysql -e "CREATE USER IF NOT EXISTS 'beldelor'@'localhost' IDENTIFIED BY 'beldelor';
          GRANT ALL PRIVILEGES ON *.* TO 'beldelor'@'localhost';"
