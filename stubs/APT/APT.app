; Example application file of the application APT, read by the stand-in application list (stubs/DCAppleLib).
dco_APT\fingerprintconn:cs=Provider=Microsoft.ACE.OLEDB.12.0;Data Source=Fingerprint.db;Password=apt2026
fingerprint=Fingerprint
dco_APT\setupdco=Setup.xml
