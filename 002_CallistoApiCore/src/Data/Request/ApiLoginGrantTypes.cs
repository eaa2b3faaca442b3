namespace Callisto.Api.Data.Request
{
  /// <summary>
  /// Sent by name as grant_type, so the members stay lower case.
  /// </summary>
  public enum ApiLoginGrantTypes
  {
    password,
    pin
  }
}
