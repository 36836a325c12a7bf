#!/bin/sh
# Sets up the printer stand-in: CUPS from Debian's packages with two queues, LabelPrinter and
# OfficePrinter, whose capture backend writes each job into $CAPTURE_DIR/<queue>/job-<id>.
set -e
CAPTURE_DIR="${CAPTURE_DIR:-/tmp/quasalin-capture}"
here="$(cd "$(dirname "$0")" && pwd)"
SUDO=""; [ "$(id -u)" -ne 0 ] && SUDO="sudo"

if ! command -v cupsd >/dev/null || ! command -v lpr >/dev/null; then
    $SUDO apt-get update -q
    DEBIAN_FRONTEND=noninteractive $SUDO apt-get install -y -q cups cups-bsd
fi
$SUDO install -m 0755 "$here/capture" /usr/lib/cups/backend/capture
if ! pgrep -x cupsd >/dev/null; then
    $SUDO cupsd
fi
for i in $(seq 1 30); do lpstat -r >/dev/null 2>&1 && break; sleep 1; done
for queue in LabelPrinter OfficePrinter; do
    mkdir -p "$CAPTURE_DIR/$queue"
    chmod 1777 "$CAPTURE_DIR" "$CAPTURE_DIR/$queue"
    $SUDO lpadmin -p "$queue" -E -v "capture:$CAPTURE_DIR/$queue" 2>/dev/null
done
lpstat -v
