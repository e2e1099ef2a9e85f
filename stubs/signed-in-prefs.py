#!/usr/bin/env python3
# Part of the device stand-in's tools: writes the device's stored preferences as a licensed sign-in leaves them
# (SettingsAdapter.SaveUserInformation and SaveLicenseInformation), for trying the jobs behind the sign-in. The
# backend stand-in refuses every app licence, so a sign-in from the login page never gets there; the app itself
# is not changed for it. The values come from the backend stand-in's seed (stubs/Backend/seed/users.json), as
# its login and usergroup routes would answer them. The file is the one the Xamarin.Essentials stand-in reads:
# <data folder>/.local/share/shared_prefs/default.json.
#   python3 stubs/signed-in-prefs.py <device data folder> <user> [domain] [--backend http://127.0.0.1:5080]
import datetime
import json
import os
import sys

args = [a for a in sys.argv[1:] if not a.startswith("--")]
backend = "http://127.0.0.1:5080"
if "--backend" in sys.argv:
    backend = sys.argv[sys.argv.index("--backend") + 1]
    args.remove(backend)
if len(args) < 2:
    sys.exit("usage: signed-in-prefs.py <device data folder> <user> [domain] [--backend http://127.0.0.1:5080]")
data, login = args[0], args[1]

seed = os.path.join(os.path.dirname(os.path.abspath(__file__)), "Backend", "seed", "users.json")
users = json.load(open(seed, encoding="utf-8"))["users"]
user = next((u for u in users if u["username"].lower() == login.lower()), None)
if user is None:
    sys.exit("no user %s in %s" % (login, seed))
domain = args[2] if len(args) > 2 else user["domains"][0]
if domain not in user["domains"]:
    sys.exit("user %s has no domain %s" % (login, domain))
group = user["usergroups"].get(domain, {"valueText": "", "valueArray": []})

# .NET ticks (100 ns since 0001-01-01) of now, UTC: the last credentials check, so the daily re-check waits.
epoch = datetime.datetime(1, 1, 1, tzinfo=datetime.timezone.utc)
ticks = (datetime.datetime.now(datetime.timezone.utc) - epoch) // datetime.timedelta(microseconds=1) * 10

prefs = {
    "ValriVio.v1.Login": user["username"],
    "ValriVio.v1.Password": user["password"],
    "ValriVio.v1.UserFullName": user["prename"] + " " + user["name"],
    "ValriVio.v1.UserId": user["username"],
    "ValriVio.v1.SeldenorDataUsername": user["username"],
    "ValriVio.v1.SeldenorDomain": domain,
    "ValriVio.v1.SeldenorWebserviceURL": backend.rstrip("/"),
    "ValriVio.v1.SeldenorAdrNr": str(user["adrNr"]),
    "ValriVio.v1.UsergroupMaster": group["valueText"],
    "ValriVio.v1.Usergroups": json.dumps(group["valueArray"], separators=(",", ":")) if group["valueArray"] else "",
    "v1.LastCredentialsCheckUtc": ticks,
    "ValriVio.v1.Domains": json.dumps(user["domains"], separators=(",", ":")),
    "ValriVio.v1.IsContactsAllowedKey": True,
    "ValriVio.v1.IsDocumentsAllowedKey": True,
}

folder = os.path.join(data, ".local", "share", "shared_prefs")
os.makedirs(folder, exist_ok=True)
path = os.path.join(folder, "default.json")
existing = json.load(open(path, encoding="utf-8")) if os.path.exists(path) else {}
existing.update(prefs)
with open(path, "w", encoding="utf-8") as f:
    json.dump(existing, f, indent=2, ensure_ascii=False)
print("signed in as %s (%s) in %s" % (user["username"], domain, path))
