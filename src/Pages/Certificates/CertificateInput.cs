/*
 * Certificate entry form model whose subject, issuer, serial number and validity dates are checked
 * by data-annotation attributes, plus a record pairing an id and name with a binding and port.
 */
using System.ComponentModel.DataAnnotations;

namespace DravoZa.Pages.Certificates;

public sealed class CertificateInput
{
    [Required]
    [StringLength(300)]
    [Display(Name = "Тема сертификата")]
    public string Subject { get; set; } = null!;

    [Required]
    [StringLength(300)]
    [Display(Name = "Издатель")]
    public string Issuer { get; set; } = null!;

    [StringLength(128)]
    [Display(Name = "Серийный номер")]
    public string? SerialNumber { get; set; }

    [DataType(DataType.Date)]
    [Display(Name = "Действует с")]
    public DateOnly IssuedOn { get; set; } = DateOnly.FromDateTime(DateTime.Today);

    [Required]
    [DataType(DataType.Date)]
    [Display(Name = "Действителен до")]
    public DateOnly ExpiresOn { get; set; } = DateOnly.FromDateTime(DateTime.Today.AddYears(1));
}

public sealed record AssetLink(int Id, string Name, string Binding, string Port);
