@"%~dp0..\..\eSign.exe" stdio %*
