#!/bin/sh
# A stand-in for the desktop's web browser: the timesheet client opens links with the
# program named by the BROWSER environment variable. This records each link it is handed, one a
# line, in $BROWSER_LOG (default: $TMPDIR/browser-links.txt), instead of opening it.
log="${BROWSER_LOG:-${TMPDIR:-/tmp}/browser-links.txt}"
for link in "$@"; do
  echo "$link" >> "$log"
done
