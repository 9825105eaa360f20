#!/usr/bin/env bash
# Setup for the HTTPS addresses the code names (run as root): the MDS stand-in's and the manager's
# (appmanager.example, the default of a new Setting.json, and subscriptions.example, which the
# settings program saves), and Salla's (accounts.salla.sa, api.salla.dev, as the Salla client
# names them). It makes a self-signed certificate for them, adds it to Mono's trust
# store (cert-sync), maps the host names to this machine in /etc/hosts, then prints the command that serves
# stubs/WebApis on those addresses as well as on plain HTTP. Each certificate gets a subject of its
# own, since Mono's trust store keeps one certificate per subject.
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)/bin/https"
mkdir -p "$dir"
if [ ! -f "$dir/mds.crt" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost/OU=stand-in $(date +%s%N)" \
        -addext "subjectAltName=DNS:localhost,DNS:mds-dev-api.example,DNS:appmanager.example,DNS:subscriptions.example,DNS:accounts.salla.sa,DNS:api.salla.dev" \
        -addext "basicConstraints=critical,CA:TRUE" \
        -keyout "$dir/mds.key" -out "$dir/mds.crt" 2>/dev/null
fi
cert-sync --quiet "$dir/mds.crt"
for host in mds-dev-api.example appmanager.example subscriptions.example accounts.salla.sa api.salla.dev; do
    grep -q " $host\$" /etc/hosts || echo "127.0.0.1 $host" >> /etc/hosts
done
echo "dotnet stubs/WebApis/bin/Release/net10.0/WebApis.dll --urls \"http://127.0.0.1:18080;https://localhost:56086;https://localhost:44359;https://mds-dev-api.example:443\" --Kestrel:Certificates:Default:Path=$dir/mds.crt --Kestrel:Certificates:Default:KeyPath=$dir/mds.key"
