/*
 * Holds the fixed text of a license offer request message: one CRLF-separated string with
 * placeholder tokens, a fill-in form for the applicant and a confidentiality notice in German and
 * English.
 */
namespace ixvaDor.Models;

internal class LicenseRequestTemplate {
    /// <summary>
    /// The column header row uses fixed-width spacing, so rows placed under it line up only if
    /// padded to the same widths. The ##licscurrent## and ##licsverbose## tokens are literal text
    /// here, so anything replacing them must match the doubled hash signs exactly. The
    /// LICENSE_REQUEST start and end markers sit back to back with nothing between them. The field
    /// is public, static and not readonly, so any change made through it is seen by every later
    /// reader.
    /// </summary>
    public static string content =
        "\r\n" +
        "This is an offer request for the following software sent by Calsaria AG Software License.\r\n" +
        "\r\n" +
        "Current Licenses:\r\n" +
        "License Type                   Application            Start             Expire                   State\r\n" +
        "##licscurrent##\r\n" +
        "\r\n" +
        "License Request for product:\r\n" +
        "##licsverbose##\r\n" +
        "\r\n" +
        "Please fill in the following information below:\r\n" +
        "    Surname applicant:______\r\n" +
        "    Name applicant:______\r\n" +
        "    Company name:______\r\n" +
        "    Address company:______\r\n" +
        "    Country:______\r\n" +
        "    Contact  phone no.:______\r\n" +
        "    E-mail address for quotation:______\r\n" +
        "    Product requested:______\r\n" +
        "\r\n" +
        "\r\n" +
        "\r\n" +
        "Calsaria AG\r\n" +
        "calsariaLICENSE\r\n" +
        "\r\n" +
        "\r\n" +
        "Please, do not delete the following Lines!\r\n" +
        "\r\n" +
        "###LICENSE_REQUEST######LICENSE_REQUEST_END###\r\n" +
        "\r\n" +
        "Diese E-Mail enthält vertrauliche und/oder rechtlich geschützte Informationen. Wenn Sie nicht der richtige Adressat sind oder diese E-Mail irrtümlich erhalten haben, informieren Sie bitte sofort den Absender und vernichten Sie diese Mail. Das unerlaubte Kopieren sowie die unbefugte Weitergabe dieser Mail ist nicht gestattet.\r\n" +
        "\r\n" +
        "This e-mail may contain confidential and/or privileged information. If you are not the intended recipient (or have received this e-mail in error) please notify the sender immediately and destroy this e-mail. Any unauthorised copying, disclosure or distribution of the material in this e-mail is strictly forbidden.\r\n" +
        "        ";
}
