#!/bin/bash
# Starts the agent under Mono with the stand-ins: device service (battery 57, charging, 135 minutes)
# and release server (tag 1.0.0.0) on 127.0.0.1:8765, where the agent's config is pointed.
# With TOAST (and TITLE) set, the service sends that toast to the agent once its pipe answers.
cd "$(dirname "$0")/.."
out=bin/Debug/net48
toast=()
[ -n "$TOAST" ] && toast=("$TOAST" "$TITLE")
(cd stubs/SoraV2Utils_Service/$out && mono SoraV2Utils_Service.exe "${BATTERY:-57}" "${CHARGING:-1}" "${RUNTIME:-135}" "${toast[@]}" &)
(cd stubs/ReleaseServer/$out && mono ReleaseServer.exe 8765 "${TAG:-1.0.0.0}" &)
sed -i 's#https://git.example#http://127.0.0.1:8765#' src/SoraV2Utils_Agent/$out/SoraV2Utils_Agent.exe.config
sleep 2
cd src/SoraV2Utils_Agent/$out && exec mono SoraV2Utils_Agent.exe
