# Stands in for the localization utility that pulls the translation spreadsheet: it reads a local
# tab-separated sheet (header row "id", then one locale name per column) and writes <locale>.xml tables.
import argparse
import os
import xml.etree.ElementTree as ET

parser = argparse.ArgumentParser()
parser.add_argument("--spreadsheet", required=True, help="sheet file, relative to this script's folder")
parser.add_argument("--xml_locales_path", required=True)
# Accepted so the editor's command line works unchanged; a local sheet needs no service access.
for name in ("scopes", "sheet", "ranges", "client_secret_path"):
	parser.add_argument("--" + name)
args = parser.parse_args()

sheet = os.path.join(os.path.dirname(os.path.abspath(__file__)), args.spreadsheet)
with open(sheet, encoding="utf-8", newline="") as f:
	rows = [line.rstrip("\r\n").split("\t") for line in f if line.strip()]

os.makedirs(args.xml_locales_path, exist_ok=True)
for col, locale in enumerate(rows[0][1:], 1):
	root = ET.Element("strings")
	for row in rows[1:]:
		if col < len(row) and row[col]:
			ET.SubElement(root, "string", name=row[0]).text = row[col]
	ET.indent(root)
	path = os.path.join(args.xml_locales_path, locale + ".xml")
	ET.ElementTree(root).write(path, encoding="utf-8", xml_declaration=True)
	print("wrote %s (%d strings)" % (path, len(root)))
