# The Python core of PocketCoder with German messages: the core of PC_core_en.py.
import PC_core_en

PC_core_en.MESSAGES.update({
    'corrupted': 'Python-Kern: fehlerhafte Daten empfangen: %r',
    'parameters': 'Python-Kern: falsche Anzahl von Parametern empfangen: %r',
    'unknown': 'Python-Kern: unbekanntes Modul %s',
    'failed': 'Modul %s ist fehlgeschlagen: %s',
})
PC_core_en.serve()
