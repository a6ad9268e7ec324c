/*
 * Carries one license row for display: preformatted date and state strings, the source license
 * object in Tag, and a three-way state.
 */
namespace ixvaDor.Models;

public class LicenseViewModel {
    public string ApplicationName { get; set; }

    public string StartDateDisplay { get; set; }

    public string ExpireDateDisplay { get; set; }

    public string StateDisplay { get; set; }

    public object Tag { get; set; }

    public LicenseState LicenseState { get; set; }
}

public enum LicenseState {
    Ok,
    Expired,
    NotActive
}
