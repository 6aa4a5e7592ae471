using Microsoft.EntityFrameworkCore;
using DravoZa.Data;
using DravoZa.Models;

namespace DravoZa.Services;

/// <summary>İçeri aktarma hedefi: anahtar, başlık, örnek sütun başlıkları ve örnek CSV.</summary>
public sealed record ImportTarget(string Key, string Title, string SampleHeaders, string ExampleCsv);

/// <summary>Ayrıştırılmış içeri aktarma satırları (sütun adı → değer).</summary>
public sealed record ImportParseResult(IReadOnlyList<Dictionary<string, string>> Rows);

/// <summary>Bir import özet raporu — hedef, satır sonuçları ve aksiyon başına sayılar.</summary>
public sealed record ImportResult(ImportTarget Target, List<ImportRow> Rows)
{
    /// <summary>
    /// Each count rescans Rows on every read and is not cached, so rows added to or removed from
    /// the list later are reflected. A row falls into at most one bucket because it has a single
    /// Action. An empty list gives zero everywhere.
    /// </summary>
    public int Creates   => Rows.Count(r => r.Action == ImportAction.Create);
    public int Updates   => Rows.Count(r => r.Action == ImportAction.Update);
    public int Duplicates=> Rows.Count(r => r.Action == ImportAction.Duplicate);
    public int Errors    => Rows.Count(r => r.Action == ImportAction.Error);
}

/// <summary>Satır başına sonuç kaydı: kaynak satır numarası + anahtar + aksiyon + mesaj.</summary>
public sealed record ImportRow(int SourceRow, string Key, ImportAction Action, string Message);
