# A card without a PKCS#15 application (no EF.DIR, no DF 5015): the CardManager PKCS#15 page offers to create it.
# Format as in card.profile.
historical VCARD 3.0
chip VCHIP
memory 65536
ef 3F00/2F02 data=5A081234567890ABCDEF
pin 01 123456 tries=3 puk=02
pin 81 654321 tries=3 puk=02
pin 02 12345678 tries=10
