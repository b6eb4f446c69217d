#!/usr/bin/env bash
# Installs (from Debian's packages) and starts the local servers the provider tests use, all on
# 127.0.0.1 and all under one test user; prints their ports and writes them to $STATE/servers.env.
#   SFTP   openssh-server, own sshd instance   (password and private-key login)
#   FTP    vsftpd, own instance                (plain and explicit TLS on one port)
#   WebDAV rclone serve webdav                 (basic auth)
# Safe to run again: servers already listening are left as they are. Needs root.
set -euo pipefail

STATE=${DALMELIO_SERVERS_DIR:-/tmp/dalmelio-servers}
TEST_USER=${DALMELIO_TEST_USER:-dltest}
TEST_PASS=${DALMELIO_TEST_PASS:-dltest-pw}
SFTP_PORT=${DALMELIO_SFTP_PORT:-2222}
FTP_PORT=${DALMELIO_FTP_PORT:-2121}
FTP_PASV_MIN=${DALMELIO_FTP_PASV_MIN:-30000}
FTP_PASV_MAX=${DALMELIO_FTP_PASV_MAX:-30019}
DAV_PORT=${DALMELIO_DAV_PORT:-8081}

listening() { (exec 3<>/dev/tcp/127.0.0.1/"$1") 2>/dev/null; }
wait_port() { for _ in $(seq 1 50); do listening "$1" && return 0; sleep 0.2; done; echo "port $1 did not open" >&2; return 1; }

missing=()
command -v sshd >/dev/null 2>&1 || [ -x /usr/sbin/sshd ] || missing+=(openssh-server)
[ -x /usr/sbin/vsftpd ] || missing+=(vsftpd)
command -v rclone >/dev/null 2>&1 || missing+=(rclone)
command -v ssh-keygen >/dev/null 2>&1 || missing+=(openssh-client)
command -v openssl >/dev/null 2>&1 || missing+=(openssl)
if [ ${#missing[@]} -gt 0 ]; then
  # Package scripts must not start the system's own sshd/vsftpd (policy-rc.d refuses starts).
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq >/dev/null
  apt-get install -y -qq --no-install-recommends "${missing[@]}" >/dev/null
fi

mkdir -p "$STATE"
chmod 755 "$STATE"

# The test user: a real account, since sshd and vsftpd log in through the system's users.
if ! id "$TEST_USER" >/dev/null 2>&1; then
  useradd -m -s /bin/bash "$TEST_USER"
fi
echo "$TEST_USER:$TEST_PASS" | chpasswd
HOME_DIR=$(getent passwd "$TEST_USER" | cut -d: -f6)

# --- SFTP (sshd) ---
if [ ! -f "$STATE/id_test" ]; then
  ssh-keygen -q -t ed25519 -N '' -C dalmelio-test -f "$STATE/id_test"
  ssh-keygen -q -t rsa -b 2048 -N 'key-pass' -C dalmelio-test-protected -f "$STATE/id_test_protected"
fi
chmod 644 "$STATE/id_test" "$STATE/id_test_protected"   # the tests run as another user too
install -d -m 700 -o "$TEST_USER" -g "$TEST_USER" "$HOME_DIR/.ssh"
cat "$STATE/id_test.pub" "$STATE/id_test_protected.pub" > "$HOME_DIR/.ssh/authorized_keys"
chown "$TEST_USER:$TEST_USER" "$HOME_DIR/.ssh/authorized_keys"
chmod 600 "$HOME_DIR/.ssh/authorized_keys"
[ -f "$STATE/ssh_host_ed25519_key" ] || ssh-keygen -q -t ed25519 -N '' -f "$STATE/ssh_host_ed25519_key"
[ -f "$STATE/ssh_host_rsa_key" ] || ssh-keygen -q -t rsa -b 2048 -N '' -f "$STATE/ssh_host_rsa_key"
mkdir -p /run/sshd
cat > "$STATE/sshd_config" <<EOF
ListenAddress 127.0.0.1
Port $SFTP_PORT
HostKey $STATE/ssh_host_ed25519_key
HostKey $STATE/ssh_host_rsa_key
PidFile $STATE/sshd.pid
PasswordAuthentication yes
KbdInteractiveAuthentication no
PubkeyAuthentication yes
PermitRootLogin no
UsePAM yes
AllowUsers $TEST_USER
Subsystem sftp internal-sftp
EOF
if ! listening "$SFTP_PORT"; then
  /usr/sbin/sshd -f "$STATE/sshd_config" -E "$STATE/sshd.log"
  wait_port "$SFTP_PORT"
fi

# --- FTP (vsftpd): plain FTP and explicit TLS (AUTH TLS) on the same port ---
if [ ! -f "$STATE/ftp.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=127.0.0.1/O=DalmeLio test" \
    -keyout "$STATE/ftp.pem" -out "$STATE/ftp.pem" 2>/dev/null
fi
chmod 600 "$STATE/ftp.pem"
openssl x509 -in "$STATE/ftp.pem" -out "$STATE/ftp.crt"
chmod 644 "$STATE/ftp.crt"
mkdir -p /var/run/vsftpd/empty
cat > "$STATE/vsftpd.conf" <<EOF
listen=YES
listen_ipv6=NO
listen_address=127.0.0.1
listen_port=$FTP_PORT
background=YES
anonymous_enable=NO
local_enable=YES
write_enable=YES
local_umask=022
# The user's home is the FTP root ("/"), where the tests work.
chroot_local_user=YES
allow_writeable_chroot=YES
pasv_enable=YES
pasv_address=127.0.0.1
pasv_min_port=$FTP_PASV_MIN
pasv_max_port=$FTP_PASV_MAX
secure_chroot_dir=/var/run/vsftpd/empty
pam_service_name=vsftpd
userlist_enable=YES
userlist_deny=NO
userlist_file=$STATE/vsftpd.users
seccomp_sandbox=NO
delay_failed_login=0
xferlog_enable=YES
vsftpd_log_file=$STATE/vsftpd.log
ssl_enable=YES
allow_anon_ssl=NO
force_local_logins_ssl=NO
force_local_data_ssl=NO
ssl_tlsv1=YES
ssl_sslv2=NO
ssl_sslv3=NO
require_ssl_reuse=NO
ssl_ciphers=HIGH
rsa_cert_file=$STATE/ftp.pem
rsa_private_key_file=$STATE/ftp.pem
EOF
echo "$TEST_USER" > "$STATE/vsftpd.users"
if ! listening "$FTP_PORT"; then
  /usr/sbin/vsftpd "$STATE/vsftpd.conf"
  wait_port "$FTP_PORT"
fi

# --- WebDAV (rclone) ---
DAV_ROOT="$STATE/webdav"
mkdir -p "$DAV_ROOT"
if ! listening "$DAV_PORT"; then
  nohup rclone serve webdav "$DAV_ROOT" --addr "127.0.0.1:$DAV_PORT" --user "$TEST_USER" --pass "$TEST_PASS" \
    >"$STATE/webdav.log" 2>&1 &
  echo $! > "$STATE/webdav.pid"
  wait_port "$DAV_PORT"
fi

cat > "$STATE/servers.env" <<EOF
DALMELIO_TEST_USER=$TEST_USER
DALMELIO_TEST_PASS=$TEST_PASS
DALMELIO_SFTP_PORT=$SFTP_PORT
DALMELIO_SFTP_HOME=$HOME_DIR
DALMELIO_SFTP_KEY=$STATE/id_test
DALMELIO_SFTP_KEY_PROTECTED=$STATE/id_test_protected
DALMELIO_SFTP_KEY_PASSPHRASE=key-pass
DALMELIO_FTP_PORT=$FTP_PORT
DALMELIO_FTP_HOME=$HOME_DIR
DALMELIO_FTP_CERT=$STATE/ftp.crt
DALMELIO_DAV_PORT=$DAV_PORT
DALMELIO_DAV_URL=http://127.0.0.1:$DAV_PORT/
DALMELIO_DAV_ROOT=$DAV_ROOT
EOF
chmod 644 "$STATE/servers.env"

echo "SFTP   127.0.0.1:$SFTP_PORT  user $TEST_USER / $TEST_PASS, keys $STATE/id_test, $STATE/id_test_protected (passphrase key-pass)"
echo "FTP    127.0.0.1:$FTP_PORT  user $TEST_USER / $TEST_PASS, plain or explicit TLS (AUTH TLS), passive $FTP_PASV_MIN-$FTP_PASV_MAX"
echo "WebDAV http://127.0.0.1:$DAV_PORT/  user $TEST_USER / $TEST_PASS, root $DAV_ROOT"
echo "settings: $STATE/servers.env"
