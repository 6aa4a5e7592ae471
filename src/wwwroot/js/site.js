// Data grids: each [data-grid] gets a search box that filters its [data-grid-row] rows, [data-sort]
// buttons that sort them by the n-th column (again to reverse), and a pager of 25 rows a page.
document.querySelectorAll("[data-grid]").forEach(grid => {
    const body = grid.querySelector("[data-grid-body]");
    const search = grid.querySelector("[data-grid-search]");
    const status = grid.querySelector("[data-page-status]");
    const size = 25;
    let page = 0, column = -1, ascending = true;
    const cell = (row, n) => row.children[n]?.textContent.trim() ?? "";

    function show() {
        const query = (search?.value ?? "").toLowerCase();
        const rows = [...body.querySelectorAll("[data-grid-row]")];
        const matching = rows.filter(row => row.textContent.toLowerCase().includes(query));
        const pages = Math.max(1, Math.ceil(matching.length / size));
        page = Math.min(Math.max(page, 0), pages - 1);
        rows.forEach(row => row.hidden = true);
        matching.slice(page * size, (page + 1) * size).forEach(row => row.hidden = false);
        if (status) status.textContent = `Page ${page + 1} of ${pages} (${matching.length} rows)`;
    }

    search?.addEventListener("input", () => { page = 0; show(); });
    grid.querySelectorAll("[data-sort]").forEach(button => button.addEventListener("click", () => {
        const n = Number(button.dataset.sort);
        ascending = column === n ? !ascending : true;
        column = n;
        [...body.querySelectorAll("[data-grid-row]")]
            .sort((a, b) => cell(a, n).localeCompare(cell(b, n), undefined, { numeric: true }) * (ascending ? 1 : -1))
            .forEach(row => body.appendChild(row));
        page = 0;
        show();
    }));
    grid.querySelector("[data-page-prev]")?.addEventListener("click", () => { page--; show(); });
    grid.querySelector("[data-page-next]")?.addEventListener("click", () => { page++; show(); });
    show();
});
