#!/bin/sh
# Starts Debian's slapd (OpenLDAP) on ldap://127.0.0.1:$2 as the domain controller the Active
# Directory screen binds to, seeded with the domain example.test, its administrator
# (example.test\Administrator, password Passw0rd!) and a few OUs. Users may change their own password;
# the administrator may set anyone's. $1: a scratch folder.
set -e
dir=$1; port=$2
rm -rf "$dir"; mkdir -p "$dir/db"
cat > "$dir/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
pidfile $dir/slapd.pid
modulepath /usr/lib/ldap
moduleload back_mdb
database mdb
suffix "dc=example,dc=test"
rootdn "cn=Manager,dc=example,dc=test"
rootpw seed-only
directory $dir/db
access to attrs=userPassword by self write by dn.exact="cn=Administrator,cn=Users,dc=example,dc=test" write by anonymous auth
access to * by anonymous auth by users read
CONF
/usr/sbin/slapd -f "$dir/slapd.conf" -h "ldap://127.0.0.1:$port/"
# slapd writes its pid file before it listens: wait (up to 15 s) until it answers.
for i in $(seq 50); do ldapwhoami -x -H "ldap://127.0.0.1:$port" >/dev/null 2>&1 && break; sleep 0.3; done
ldapadd -x -H "ldap://127.0.0.1:$port" -D "cn=Manager,dc=example,dc=test" -w seed-only >/dev/null <<LDIF
dn: dc=example,dc=test
objectClass: dcObject
objectClass: organization
dc: example
o: example.test

dn: cn=Users,dc=example,dc=test
objectClass: organizationalRole
cn: Users

dn: cn=Administrator,cn=Users,dc=example,dc=test
objectClass: inetOrgPerson
cn: Administrator
sn: Administrator
userPassword: Passw0rd!

dn: ou=Sales,dc=example,dc=test
objectClass: organizationalUnit
ou: Sales

dn: ou=Engineering,dc=example,dc=test
objectClass: organizationalUnit
ou: Engineering

dn: ou=Servers,ou=Engineering,dc=example,dc=test
objectClass: organizationalUnit
ou: Servers
LDIF
