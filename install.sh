#!/usr/bin/env bash
# Installs what a fresh Debian machine lacks to build, test and start ZenbeNo (run as root).
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq mono-devel libmono-system-windows-forms4.0-cil libgdiplus xvfb gcc >/dev/null
# On Windows the installer makes this folder; the add-in keeps its price list and logo there.
mkdir -p ~/AppData/Local/VALVANIA/ZenbeNo
# The configurator's stand-in, under the name "Конфигуратор" starts.
cc -O2 -o ~/AppData/Local/VALVANIA/ZenbeNo/Konfigurator_NVO_VALVANIA.exe "$(dirname "$0")/stubs/Konfigurator/konfigurator.c"
