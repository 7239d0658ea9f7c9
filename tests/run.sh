#!/bin/bash
# Builds src, starts the built Backend.dll as its users do and checks each job with curl.
cd "$(dirname "$0")/.." || exit 2
out=$(mktemp -d) pass=0 fail=0
trap 'kill $pid $py 2>/dev/null; kill -KILL $upid 2>/dev/null; rm -rf "$out"' EXIT
dotnet build src -o "$out" -v q --nologo || exit 1
t() { if [[ $2 == *"$3"* ]]; then ((pass++)); else ((fail++)); echo "FAIL $1: $2"; fi; }
get() { for i in {1..100}; do curl -s -w ' %{http_code}' "$@" && return; sleep 0.2; done; }
start() { (cd "$out" && exec dotnet Backend.dll >/dev/null) & pid=$!; }
start
t health "$(get http://127.0.0.1:8082/_health)" 'Healthy 200'
t hosts "$(get -H 'Host: example.com' http://127.0.0.1:8082/_health)" ' 400'
t web "$(get http://localhost:8082/web/)" '<h1>Back end</h1>'
kill $pid; wait $pid
echo '{"Network":{"Endpoints":{"Http":{"Url":"http://127.0.0.1:5082"}}}}' >"$out/appsettings.json"
start
t settings "$(get http://127.0.0.1:5082/_health)" 'Healthy 200'
kill $pid; wait $pid; rm "$out/appsettings.json"
python3 -c 'import socket,sys;s=socket.socket(socket.AF_UNIX,socket.SOCK_DGRAM);s.bind(sys.argv[1]);s.settimeout(60);print(s.recv(99))' "$out/n" >"$out/ready" & py=$!
until [ -S "$out/n" ]; do sleep 0.1; done
(cd "$out" && NOTIFY_SOCKET=$out/n exec unshare -fp --kill-child dotnet Backend.dll >/dev/null) & upid=$!
wait $py
t systemd "$(<"$out/ready")" 'READY=1'
kill -KILL $upid; wait $upid 2>/dev/null
echo "$pass passed, $fail failed"
[ $fail = 0 ]
