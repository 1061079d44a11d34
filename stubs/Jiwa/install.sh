#!/usr/bin/env bash
# Stand-in for the ERP's installer: writes the registry key that the program looks for
# (HKLM\Software\Jiwa Financials\Jiwa 7, value Path) into Mono's registry, with Path set to
# this stand-in's folder. Mono looks the key's path up in lower case.
set -e
here=$(cd "$(dirname "$0")" && pwd)
key="/etc/mono/registry/LocalMachine/software/jiwa financials/jiwa 7"
mkdir -p "$key"
cat > "$key/values.xml" <<XML
<values>
<value name="Path"
type="string">$here</value>
</values>
XML
echo "Jiwa 7 stand-in registered at $here"
