#!/usr/bin/env bash
# Printing here goes to Debian's cups-pdf: starts cupsd when it is not running and adds a PDF
# printer as the default when there is none.
if ! lpstat -r >/dev/null 2>&1; then
  cupsd
  sleep 1
fi
if ! lpstat -d 2>/dev/null | grep -q ':'; then
  lpadmin -p PDF -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
  lpadmin -d PDF
fi
