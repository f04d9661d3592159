#!/usr/bin/env bash
# Printing here goes to Debian's cups-pdf: starts cupsd when it is not running and adds a PDF
# printer as the default when there is none.
if ! lpstat -r 2>/dev/null | grep -q "is running"; then
  cupsd
  for i in 1 2 3 4 5 6 7 8 9 10; do
    lpstat -r 2>/dev/null | grep -q "is running" && break
    sleep 1
  done
fi
if ! lpstat -d 2>/dev/null | grep -q ':'; then
  lpadmin -p PDF -E -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_opt.ppd 2>/dev/null
  lpadmin -d PDF
fi
