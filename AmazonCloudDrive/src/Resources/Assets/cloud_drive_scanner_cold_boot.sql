-- Cold boot of the sync folder, run with the cloud database attached as clouddb and the sync
-- database as syncdb. For every available cloud node under the root that the sync database does
-- not hold yet, and that no excluded folder hides, adds a files row with cloud_status 0 (None), Waiting (1), transfer_type NonBlocking (1), as a file (1) or folder (2).
-- local_parent_path is the path from the root, _:/:_ standing for the directory separator. The
-- caller then prefixes it with the sync folder and marks the rows as cold boot
with recursive tree(id, parent_path, path) as (
    select id, null, '' from clouddb.nodes where isRoot = 1
    union all
    select n.id, t.path, t.path || '_:/:_' || n.name
    from tree t
        inner join clouddb.node_parents p on p.node_parent_id = t.id
        inner join clouddb.nodes n on n.id = p.node_id
    where n.status = 'AVAILABLE'
        and n.kind in ('FILE', 'FOLDER')
        and n.id not in (select node_id from syncdb.excluded_folders where node_id is not null)
)
insert into syncdb.files (root, local_name, local_parent_path, node_id, cloud_status, retries, status, transfer_type, target_type)
select 0, n.name, t.parent_path, n.id, 0, 0, 1, 1, case n.kind when 'FOLDER' then 2 else 1 end
from tree t
    inner join clouddb.nodes n on n.id = t.id
where t.parent_path is not null
    and n.id not in (select node_id from syncdb.files where node_id is not null)
