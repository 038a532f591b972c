#!/bin/sh
# A stand-in for the accounting and documents desktop programs that the timesheet client hands
# matters to. Usage: desktop-program.sh "<process name>"
# It runs under the given process name (a copy of this machine's sh named so, which is what the
# client's process lookup sees), shows each request file the client writes into $TMPDIR/AccDoc,
# and removes it, as the real program does once it has acted on it.
name="$1"
if [ -z "$name" ]; then
  echo "usage: $0 \"<process name>\"" >&2
  exit 2
fi
if [ "$DESKTOP_STANDIN_RUNNING" != 1 ]; then
  dir="${TMPDIR:-/tmp}/desktop-standin"
  mkdir -p "$dir"
  cp /bin/sh "$dir/$name"
  DESKTOP_STANDIN_RUNNING=1 exec "$dir/$name" "$0" "$name"
fi
folder="${TMPDIR:-/tmp}/AccDoc"
mkdir -p "$folder"
echo "$name: watching $folder"
while true; do
  for file in "$folder"/*.xml; do
    [ -f "$file" ] || continue
    echo "=== $(basename "$file")"
    cat "$file"
    echo
    echo "=== end"
    rm -f "$file"
  done
  sleep 0.3
done
