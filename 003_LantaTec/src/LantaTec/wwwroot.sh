#!/usr/bin/env bash
# Installs LantaTec's front-end libraries from npm (package.json) into wwwroot/, where the views load
# them from (SweetAlert 2.x: the views call its swal(title, text, icon, options)). wwwroot/ is made here and not committed. noVNC goes to wwwroot/vnc (the KVM pages).
set -euo pipefail
cd "$(dirname "$0")"
npm install --no-audit --no-fund --loglevel=error >/dev/null
n=node_modules
w=wwwroot
rm -rf "$w"
mkdir -p "$w"/lib/{jquery,jquery-ui/js,jquery-ui/css,bootstrap/css,bootstrap/js,sweetalert,coreui/css,coreui-icons/css} "$w"/vnc
cp $n/jquery/dist/jquery.min.js "$w"/lib/jquery/
cp $n/jquery-ui/dist/jquery-ui.js "$w"/lib/jquery-ui/js/
cp $n/jquery-ui/dist/themes/base/jquery-ui.min.css "$w"/lib/jquery-ui/css/
cp -r $n/jquery-ui/dist/themes/base/images "$w"/lib/jquery-ui/css/
cp $n/bootstrap/dist/css/bootstrap.min.css "$w"/lib/bootstrap/css/
cp $n/bootstrap/dist/js/bootstrap.bundle.min.js "$w"/lib/bootstrap/js/
cp $n/sweetalert/dist/sweetalert.min.js "$w"/lib/sweetalert/
cp $n/@coreui/coreui/dist/css/coreui.min.css "$w"/lib/coreui/css/
cp $n/@coreui/icons/css/free.min.css "$w"/lib/coreui-icons/css/
cp -r $n/@coreui/icons/fonts "$w"/lib/coreui-icons/
cp -r $n/@novnc/novnc/core $n/@novnc/novnc/vendor $n/@novnc/novnc/package.json "$w"/vnc/
