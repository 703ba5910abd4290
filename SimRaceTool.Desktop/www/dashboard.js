// Shared by the index_pc_* pages: every element whose id names a field of /metryData/data shows
// that field, fetched again every 100 ms.
setInterval(async () => {
    try {
        const data = await (await fetch('/metryData/data')).json();
        for (const key in data) {
            const element = document.getElementById(key);
            if (element) element.textContent = data[key];
        }
    } catch (e) {
    }
}, 100);
