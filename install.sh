#!/usr/bin/env bash
# Installs what a fresh Debian machine lacks to build, test and start ZenbeNo (run as root).
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq mono-devel libmono-system-windows-forms4.0-cil libgdiplus xvfb >/dev/null
# On Windows the installer makes this folder; the add-in keeps its price list and logo there.
mkdir -p ~/AppData/Local/VALVANIA/ZenbeNo
