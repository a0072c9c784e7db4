#!/usr/bin/env bash
# Printers for CustomPaperSize: starts CUPS (Debian's cupsd, run as root) when it is not running and
# adds two printers from CUPS's own sample drivers, Label (the default) and Office. Nothing is ever
# printed: both point at a socket nobody listens on. Safe to run twice.
set -e
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 50); do lpstat -r 2>/dev/null | grep -q "scheduler is running" && break; sleep 0.2; done
lpstat -p Label >/dev/null 2>&1 || lpadmin -p Label -E -v socket://localhost:9100 -m drv:///sample.drv/dymo.ppd
lpstat -p Office >/dev/null 2>&1 || lpadmin -p Office -E -v socket://localhost:9100 -m drv:///sample.drv/generic.ppd
lpadmin -d Label
